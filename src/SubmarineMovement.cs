/*
 * Flies the submarine by applying forces and torque to its rigidbody while the player's mode is
 * Submarine. Physics input is read in FixedUpdate, where VerticalMoveInput is published for the
 * control panel. Update then copies depth and position from the rigidbody into the shared
 * SubmarineModel. Gravity is turned off, so vertical motion comes only from the Q and E forces.
 */
using Telranex;
using UnityEngine;
using Zenject;

public class SubmarineMovement : MonoBehaviour, IInteractionSpot
{
    [Tooltip("Скорость движения вперёд (выраженная в придаваемой силе)")]
    public float thrustForce = 10f;
    [Tooltip("Скорость вертикального движения (выраженная в придаваемой силе)")]
    public float verticalForce = 5f;
    [Tooltip("Скорость вращения (выраженная в придаваемой силе)")]
    public float turnTorque = 5f;

    private PlayerModel playerModel;
    private SubmarineModel submarineModel;

    private Rigidbody rb;

    public PlayerInteractionMode MyInteractionMode => PlayerInteractionMode.Submarine;
    private PlayerInteractionMode CurInteractionMode => playerModel.CurInteractionMode;

    [Inject]
    public void Construct(PlayerModel playerModel, SubmarineModel submarineModel)
    {
        this.playerModel = playerModel;
        this.submarineModel = submarineModel;

        rb = GetComponent<Rigidbody>();

        IInteractionSpot.AddInteractionSpot(this);
    }

    private void Start()
    {
        rb.useGravity = false;
        submarineModel.Position = rb.position;
    }

    private void OnDestroy()
    {
        IInteractionSpot.RemoveInteractionSpot(this);
    }

    void IInteractionSpot.Enable() {}

    void IInteractionSpot.Disable() {}

    private void Update()
    {
        UpdateDepth();
        submarineModel.Position = rb.position;
    }

    private void FixedUpdate()
    {
        // Reset every physics step, so the panel's handle falls back to centre once the player
        // stops piloting.
        submarineModel.VerticalMoveInput = 0f;

        if (CurInteractionMode != MyInteractionMode) return;

        float verticalInput = Input.GetAxis("Vertical");
        rb.AddForce(transform.forward * verticalInput * thrustForce);

        float horizontalInput = Input.GetAxis("Horizontal");
        // Turning is around world up, not the hull's own up axis.
        rb.AddTorque(Vector3.up * horizontalInput * turnTorque);

        float verticalMove = 0f;
        
        float currentDepth = submarineModel.GetDepthByYPosition(-rb.position.y);

        // Rising is allowed only while deeper than minDepth, which is 1300, reached at y = 0.
        if (Input.GetKey(KeyCode.Q) && currentDepth > SubmarineModel.minDepth)
        {
            verticalMove = 1f;
        }

        // Checked after Q, so holding both keys descends.
        if (Input.GetKey(KeyCode.E))
        {
            verticalMove = -1f;
        }

        submarineModel.VerticalMoveInput = verticalMove;
        rb.AddForce(Vector3.up * verticalMove * verticalForce);
    }

    private void UpdateDepth()
    {
        submarineModel.Depth = submarineModel.GetDepthByYPosition(-rb.position.y);
    }

    /// <summary>
    /// Clears both velocities before moving, so the body does not keep drifting or spinning after
    /// the jump. Sleep followed by WakeUp leaves the body awake at its new pose.
    /// </summary>
    public void Teleport(Vector3 targetPosition, Quaternion targetRotation)
    {
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        rb.position = targetPosition;
        rb.rotation = targetRotation;

        rb.Sleep();
        rb.WakeUp();
    }

    private void OnTriggerEnter(Collider other)
    {
        
    }
}
