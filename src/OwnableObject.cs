/*
 * A scene object that one owner at a time can claim, usable as a distributable point and a spawn
 * point; each instance adds itself to a shared static list in Awake and leaves it in OnDestroy
 * unless the application is quitting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class OwnableObject<OwnerType, PointType> : MonoBehaviour, IDistributablePoint, Telranex.Spawn.RelativeSpawnDistributor.ISpawnPoint
    where OwnerType : class
    where PointType : OwnableObject<OwnerType, PointType>
{
    [NonSerialized]
    private OwnerType owner;
    
    
    /// <summary>
    /// Being a static field of a generic type, there is one list for each closed PointType.
    /// </summary>
    public static List<PointType> Instances = new List<PointType>();

    public abstract Vector3 Position { get; }

    public OwnerType Owner => owner;
    public bool IsFree => owner == null;
    public bool IsBusy => owner != null;
    public float FreeTime { get; private set; }

    private void Awake()
    {
        Instances.Add(this as PointType);
    }
    
    private void OnDestroy()
    {
        if (!ApplicationQuittingChecker.IsQuitting)
        {
            if (owner != null)
                Debug.LogError("Уничтожение объекта, который не освободили");
            Free();
            Instances.Remove(this as PointType);
        }
        
    }
    public void SetOwner(OwnerType owner)
    {
        if (this.owner != null)
        {
            Debug.LogError("Попытка занять уже занятый объект");
            return;
        }
        this.owner = owner;
    }

    public void Free()
    {
        // FreeTime changes only when an owner is actually released, so repeated Free calls keep
        // the first release time.
        if (owner != null)
            FreeTime = Time.time;
        owner = null;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}
