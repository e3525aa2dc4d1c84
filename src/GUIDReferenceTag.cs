/*
 * Component that carries a persistent GUID stored as a string, registers itself with
 * GUIDReferenceSystem on Awake and unregisters on OnDestroy.
 */
using System;
using UnityEngine;

public class GUIDReferenceTag : MonoBehaviour
{
    [SerializeField , ReadonlyInspector]
    private string serializedGUID;
    private Guid _GUID;
    public Guid GUID {
        get
        {
            // Parsed from the string on first read; Guid.Parse throws if the stored text is not a
            // valid GUID.
            if(_GUID == default && !String.IsNullOrEmpty(serializedGUID))
            {
                _GUID = Guid.Parse(serializedGUID);
            }
            return _GUID;
        }
        set
        {
            _GUID = value;
            serializedGUID = value.ToString();
        }
    }

    private void Awake()
    {
        GUIDReferenceSystem.Instance.RegisterReferenceTag(this);
    }

    private void OnDestroy()
    {
        GUIDReferenceSystem.Instance.UnregisterReferenceTag(this);
    }
    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; a new GUID is assigned
    /// only if none is stored yet.
    /// </summary>
    private void Reset()
    {
        if(GUID == default)
        {
            GUID = GUIDReferenceSystem.Instance.GenerateGUID();
        }
        GUIDReferenceSystem.Instance.RegisterReferenceTag(this);
    }
}
