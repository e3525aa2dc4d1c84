/*
 * Declares a DebugBase component whose only member is a nested enum of two attach types.
 */
using UnityEngine;
using UnityEngine.Events;

public class DG_Attach : DebugBase
{
    public enum AttachType
    {
        Raycast,
        Boxcast
    }
}
