/*
 * Forwards a collider's trigger enter and exit callbacks as C# events and remembers which
 * colliders are inside. Disabling the component raises an exit for each remembered collider,
 * unless the application is quitting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TriggerEvents : MonoBehaviour
{
    public class TriggerEventArgs : EventArgs
    {
        public Collider OtherCollider { get; private set; }
        public TriggerEventArgs(Collider other)
        {
            OtherCollider = other;
        }
    }

    public event EventHandler<TriggerEventArgs> TriggerEntered;
    public event EventHandler<TriggerEventArgs> TriggerExited;

    private List<Collider> enteredTriggers = new List<Collider>();

    private void OnDisable()
    {
        if (ApplicationQuittingChecker.IsQuitting) return;

        if (enteredTriggers.Count > 0)
        {
            enteredTriggers.ForEach(x =>
            {
                TriggerExited?.Invoke(this, new TriggerEventArgs(x));
            });

            // Clearing after the loop gives each remembered collider exactly one exit here and
            // none again later.
            enteredTriggers.Clear();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The enter event fires on every callback, but the list keeps each collider only once.
        TriggerEntered?.Invoke(this, new TriggerEventArgs(other));

        if (!enteredTriggers.Contains(other))
            enteredTriggers.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        TriggerExited?.Invoke(this, new TriggerEventArgs(other));

        if (enteredTriggers.Contains(other))
            enteredTriggers.Remove(other);
    }
}
