/*
 * Exposes the player's serialized camera root and jump box as read-only properties for other
 * components.
 */
using UnityEngine;

public class PlayerInstance : MonoBehaviour
{
    public GameObject CameraRoot => cameraRoot;
    public GameObject JumpBox => jumpBox;

    [SerializeField] private GameObject cameraRoot;
    [SerializeField] private GameObject jumpBox;
}
