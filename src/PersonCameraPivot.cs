/*
 * Every frame, takes the player camera root's world position and rotation, converts them into the
 * submarine cabin's local space, and writes them into this object's local position and rotation.
 * Calling it in Start as well sets the pose before the first frame.
 */
using UnityEngine;
using Zenject;

public class PersonCameraPivot : MonoBehaviour
{
    private Transform playerCameraRoot;
    private Transform submarineCabinTransform;

    [Inject]
    public void Construct([Inject(Id = "SubmarineCabin")] GameObject submarineCabinGo, PlayerInstance playerInstance)
    {
        submarineCabinTransform = submarineCabinGo.transform;
        playerCameraRoot = playerInstance.CameraRoot.transform;
    }

    private void Start()
    {
        UpdateTransform();
    }

    private void Update()
    {
        UpdateTransform();
    }

    private void UpdateTransform()
    {
        transform.localPosition = submarineCabinTransform.InverseTransformPoint(playerCameraRoot.position);
        transform.localRotation = Quaternion.Inverse(submarineCabinTransform.rotation) * playerCameraRoot.rotation;
    }
}
