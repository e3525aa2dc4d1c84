/*
 * Raises a static event carrying this object's collider each time the component is disabled.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Collider))]
public class TriggerDisableCallback : MonoBehaviour
{
    private Collider _trigger;

    /// <summary>
    /// Found lazily, inactive children included, and cached after the first non-null result.
    /// </summary>
    private Collider Trigger
    {
        get
        {
            if (_trigger == null)
            {
                _trigger = GetComponentInChildren<Collider>(true);
            }

            return _trigger;
        }
    }

    public delegate void TriggerExitHandler(Collider trigger);
    public static event TriggerExitHandler triggerDisableEvent;
    private void OnDisable()
    {
        triggerDisableEvent?.Invoke(Trigger);
    }
}
