/*
 * Re-raises Unity's OnCollisionEnter and OnCollisionExit messages as C# events with this component
 * as sender; nothing is raised when an event has no subscribers.
 */
using UnityEngine;

public class ColliderEvents : MonoBehaviour
{
    public delegate void CollisionHandler(object sender, Collision collision);
    public event CollisionHandler CollisionStarted;
    public event CollisionHandler CollisionStopped;
                
                
    void OnCollisionEnter(Collision collision)
    {
        if(CollisionStarted != null)
            CollisionStarted(this, collision);
    }
        
    void OnCollisionExit(Collision collision)
    {
        if(CollisionStopped != null)
            CollisionStopped(this, collision);
    }
}
