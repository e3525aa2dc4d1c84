using UnityEngine;

/// <summary>
/// Marks a collider as a station; the serialized mode decides which spots it switches to.
/// </summary>
public class InteractionSpotTag : MonoBehaviour
{
    [SerializeField] PlayerInteractionMode interactionMode;
    public PlayerInteractionMode InteractionMode => interactionMode;
}
