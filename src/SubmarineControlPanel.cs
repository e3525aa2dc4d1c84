/*
 * Animates the submarine's steering wheel and vertical-move handle from player input. The
 * animation runs while the interaction mode is Submarine, and the controls ease back to rest once
 * the player leaves. Each Update handles the wheel first, then the handle. The handle follows
 * SubmarineModel.VerticalMoveInput, which SubmarineMovement writes, rather than reading keys
 * directly.
 */
using Telranex;
using UnityEngine;
using Zenject;

public class SubmarineControlPanel : MonoBehaviour
{
    [SerializeField] private Transform steeringWheel;
    [SerializeField] private Transform verticalMoveHandle;
    [SerializeField] private FloatRange horAngleRange = new FloatRange(-45f, 45f);
    [SerializeField] private FloatRange vertAngleRange = new FloatRange(-45f, 45f);
    [SerializeField] private FloatRange vertHandleMoveRange = new FloatRange(-0.0434f, 0.0434f);
    [SerializeField] private float resetWheelRate = 1f;
    [SerializeField] private float handleLerpRate = 5f;

    private PlayerModel playerModel;
    private SubmarineModel submarineModel;

    private PlayerInteractionMode CurInteractionMode => playerModel.CurInteractionMode;

    [Inject]
    public void Construct(PlayerModel playerModel, SubmarineModel submarineModel)
    {
        this.playerModel = playerModel;
        this.submarineModel = submarineModel;
    }

    private void Update()
    {
        if (CurInteractionMode == PlayerInteractionMode.Submarine)
        {
            float vertical = Input.GetAxis("Vertical");
            float horizontal = Input.GetAxis("Horizontal");

            // InverseLerp maps an axis value in -1…1 to 0…1, and Lerp maps that into the angle
            // range. With ±45, an input of 0 gives 0 degrees and an input of 1 gives 45 degrees.
            // The vertical axis drives x and the horizontal axis drives y.
            Vector3 targetVehicleRotation = new Vector3(
                Mathf.Lerp(horAngleRange.min, horAngleRange.max, Mathf.InverseLerp(-1f, 1f, vertical)),
                Mathf.Lerp(vertAngleRange.min, vertAngleRange.max, Mathf.InverseLerp(-1f, 1f, horizontal)),
                0f);

            // Lerping by rate × deltaTime eases toward the target. With rate 5 at 50 fps, about
            // 10% of the remaining gap closes each frame.
            steeringWheel.transform.localRotation = Quaternion.Lerp(steeringWheel.transform.localRotation,
                    Quaternion.Euler(targetVehicleRotation),
                    handleLerpRate * Time.deltaTime);
        }
        else if (CurInteractionMode != PlayerInteractionMode.Submarine &&
            steeringWheel.transform.rotation != Quaternion.identity)
        {
            // Damps the wheel's own x and z toward zero, dropping y at once.
            Vector3 currentEuler = steeringWheel.localEulerAngles.ToLowestEuler();

            Vector3 currentSteeringWheelEuler = new Vector3(
                currentEuler.x.Damp(0f, resetWheelRate, Time.deltaTime),
                0f,
                currentEuler.z.Damp(0f, resetWheelRate, Time.deltaTime));

            steeringWheel.transform.localRotation = Quaternion.Euler(currentSteeringWheelEuler);
        }

        if (CurInteractionMode == PlayerInteractionMode.Submarine)
        {
            float vertical = submarineModel.VerticalMoveInput;

            // VerticalMoveInput is -1, 0 or 1, which selects the range's minimum, centre or
            // maximum z. The handle's x and y are forced to zero.
            float lerpedZ = Mathf.Lerp(verticalMoveHandle.localPosition.z,
                            Mathf.Lerp(vertHandleMoveRange.min, vertHandleMoveRange.max, Mathf.InverseLerp(-1f, 1f, vertical)),
                            handleLerpRate * Time.deltaTime);
            verticalMoveHandle.localPosition = new Vector3(0f, 0f, lerpedZ);
        }
        else
        {
            // Outside Submarine mode the handle eases back to its local origin at the same rate.
            verticalMoveHandle.localPosition = Vector3.Lerp(verticalMoveHandle.localPosition,
                                                            Vector3.zero,
                                                            handleLerpRate * Time.deltaTime);
        }
    }
}
