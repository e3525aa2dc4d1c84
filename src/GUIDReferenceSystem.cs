/*
 * Keeps a lazily created single registry that maps GUIDs to the GUIDReferenceTag components
 * registered with it. Tags register and unregister themselves. Lookups return a tag's GameObject
 * or a component found under it, and the component is cached per GUID until that GUID is
 * registered or unregistered again. GenerateGUID produces GUIDs that no registered tag uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIDReferenceSystem
{
    /// <summary>
    /// Created on first access through Instance; the private constructor keeps other instances from
    /// being made.
    /// </summary>
    private static GUIDReferenceSystem _instance;
    public static GUIDReferenceSystem Instance {
        get
        {
            if(_instance == null)
            {
                _instance = new GUIDReferenceSystem();
            }
            return _instance;
        }
    }

    private Dictionary<Guid,GUIDReferenceTag> GUIDToTag = new Dictionary<Guid, GUIDReferenceTag>();
    private Dictionary<Guid,GUIDReferenceTag> GUIDToAssetTag = new Dictionary<Guid, GUIDReferenceTag>();
    private Dictionary<GameObject, HashSet<GUIDReferenceTag>> assetToTagGOs = new Dictionary<GameObject, HashSet<GUIDReferenceTag>>();
    /// <summary>
    /// Holds the last lookup result per GUID, including null when nothing was found, so a failed
    /// search is not repeated until the entry is cleared.
    /// </summary>
    private Dictionary<Guid, object> cachedComponents = new Dictionary<Guid, object>();
    private List<Guid> tempGUIDs = new List<Guid>();
    private GUIDReferenceSystem()
    {
        
    }
    /// <summary>
    /// Registering the same GUID again replaces the earlier tag and drops its cached component.
    /// </summary>
    public void RegisterReferenceTag(GUIDReferenceTag tag)
    {
        GUIDToTag[tag.GUID] = tag;
        cachedComponents.Remove(tag.GUID);
    }
    /// <summary>
    /// Only the tag registered under its GUID is removed, so a tag that replaced it stays.
    /// </summary>
    public void UnregisterReferenceTag(GUIDReferenceTag tag)
    {
        if (GUIDToTag.TryGetValue(tag.GUID, out var registered) && registered == tag)
        {
            GUIDToTag.Remove(tag.GUID);
            cachedComponents.Remove(tag.GUID);
        }
    }
    /// <summary>
    /// Retries only against registered tags, so a GUID that is stored somewhere but not registered
    /// is not detected.
    /// </summary>
    public Guid GenerateGUID()
    {
        Guid guid;
        do
        {
            guid = Guid.NewGuid();
        }while(GUIDToTag.ContainsKey(guid));
        return guid;
    }
    public GameObject GetObject(Guid guid)
    {
        if(GUIDToTag.TryGetValue(guid,out var tag))
        {
            return tag.gameObject;
        }
        return null;
    }
    /// <summary>
    /// The cache is keyed by GUID alone and the stored object is cast with as, so asking for a T
    /// other than the one first cached returns null when the cached component is not a T. An
    /// unknown GUID also gives null.
    /// </summary>
    public T GetComponent<T>(Guid guid) where T: MonoBehaviour
    {
        if(cachedComponents.TryGetValue(guid,out var component))
        {
            return component as T;
        }
        if(GUIDToTag.TryGetValue(guid,out var tag))
        {
            component = tag.GetComponentInChildren<T>();
            cachedComponents[guid] = component;
            return component as T;
        }
        return default;
    }
}
