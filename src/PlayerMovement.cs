/*
 * Moves the first-person player with a CharacterController while the shared PlayerModel's
 * interaction mode is Person. Each Update reads the run key, then moves, turns and applies jump
 * and gravity, and finally copies the position into PlayerModel. The body turns only around its up
 * axis. Looking up and down is stored as CameraPitch and applied to the CameraRoot child, and
 * VerticalRotation rebuilds the combined look rotation from that pitch. Construct must run before
 * Start, because Start reads the injected config and the cached controller. The component
 * registers itself as an interaction spot for its lifetime.
 */
using Telranex;
using UnityEngine;
using Zenject;

public class PlayerMovement : MonoBehaviour, IInteractionSpot
{
    [SerializeField] private LayerMask groundLayerMask;
    /// <summary>
    /// Buffer for the non-allocating overlap test. Only whether the hit count is zero matters, so
    /// five slots are enough.
    /// </summary>
    private Collider[] tempColliders = new Collider[5];

    private PlayerConfig playerConfig;
    private PlayerModel playerModel;
    private PlayerInstance playerInstance;

    private CharacterController charController;

    private bool _isGrounded = true;
    private bool _isOnJumpSurface = true;

    /// <summary>
    /// Holds a placeholder interval until Start replaces it with the configured jumpCooldown.
    /// </summary>
    private Timer jumpCooldownTimer = new Timer(1.0f);

    private float verticalSpeed;

    private Vector3 inputDirection;

    private bool jumpRequested;

    public bool IsGrounded
    {
        get
        {
            // Runs a fresh capsule cast on every read, so each use of IsGrounded costs a physics
            // query.
            _isGrounded = PlayerCapsuleColliderCast(Vector3.down, distance: 0.5f,
                hit: out _, groundLayerMask);
            return _isGrounded;
        }
    }
    public bool HasRunInput { get; private set; }
    /// <summary>
    /// Speed holds the raw input magnitude, not a velocity, so any stick or key input counts as
    /// moving.
    /// </summary>
    public bool IsMoving => Speed != 0.0f;
    public bool IsRunning => HasRunInput;
    public bool IsWalking => IsMoving && !IsRunning;

    public Quaternion VerticalRotation
    {
        get
        {
            // Tilts the body's forward toward world up by CameraPitch degrees. The resulting
            // rotation carries only pitch, and Rotation composes it with the body's yaw.
            Vector3 verticalForward = Vector3.RotateTowards(charController.transform.forward, Vector3.up, Mathf.Deg2Rad * CameraPitch, 1.0f);
            return Quaternion.FromToRotation(charController.transform.forward, verticalForward);
        }
    }
    public Quaternion HorizontalRotation => charController.transform.rotation;
    public Quaternion Rotation => VerticalRotation * charController.transform.rotation;

    public Vector3 Up => Rotation * Vector3.up;
    public Vector3 Forward => Rotation * Vector3.forward;
    public Vector3 Right => Rotation * Vector3.right;

    public float Speed { get; private set; }
    public float CameraPitch { get; private set; }

    public PlayerInteractionMode MyInteractionMode => PlayerInteractionMode.Person;
    private PlayerInteractionMode CurInteractionMode => playerModel.CurInteractionMode;
    private GameObject CameraRoot => playerInstance.CameraRoot;
    private GameObject JumpBox => playerInstance.JumpBox;

    /// <summary>
    /// Always negative: a configured gravity of 9.8 or -9.8 both give -9.8.
    /// </summary>
    private float Gravity => -Mathf.Abs(playerConfig.gravity);

    private bool IsOnJumpSurface
    {
        get
        {
            // Half of lossyScale gives the box's half extents in world space, so the JumpBox
            // object's scale defines the test volume.
            if (Physics.OverlapBoxNonAlloc(JumpBox.transform.position, JumpBox.transform.lossyScale / 2f, tempColliders, JumpBox.transform.rotation, groundLayerMask) == 0)
            {
                _isOnJumpSurface = false;
            }
            else
            {
                _isOnJumpSurface = true;
            }

            return _isOnJumpSurface;
        }
    }

    private Camera Camera => Camera.main;

    private Vector3 CameraLookDirection => Camera.transform.forward;

    private Vector3 DesiredVelocity
    {
        get
        {
            var horizontalInput = Input.GetAxis("Horizontal");
            var verticalInput = Input.GetAxis("Vertical");

            var inputDirection = new Vector3(horizontalInput, 0.0f, verticalInput);
            inputDirection = Vector3.ClampMagnitude(inputDirection, 1.0f);

            var inputRotation = inputDirection != Vector3.zero ? Quaternion.LookRotation(inputDirection, Vector3.up) : Quaternion.identity;

            var projectedCameraLookDirection = Vector3.ProjectOnPlane(inputRotation * CameraLookDirection, Vector3.up);

            return projectedCameraLookDirection * (inputDirection.magnitude * MaxMoveSpeed);
        }
    }

    private float MaxMoveSpeed => HasRunInput ? playerConfig.runSpeed : playerConfig.walkSpeed;

    [Inject]
    public void Construct(PlayerConfig playerConfig, PlayerModel playerModel, PlayerInstance playerInstance)
    {
        this.playerConfig = playerConfig;
        this.playerModel = playerModel;
        this.playerInstance = playerInstance;

        charController = GetComponent<CharacterController>();

        // Registration happens in Construct rather than Start, so the spot exists as soon as
        // injection completes.
        IInteractionSpot.AddInteractionSpot(this);
    }

    private void Start()
    {
        // Start runs after injection, so the config is available here.
        jumpCooldownTimer.Interval = playerConfig.jumpCooldown;
        SetupCursor();
        ResetVerticalRotation();
    }

    private void OnDestroy()
    {
        IInteractionSpot.RemoveInteractionSpot(this);
    }

    void IInteractionSpot.Enable() {}

    void IInteractionSpot.Disable() {}

    private void SetupCursor()
    {
    }

    private void Update()
    {
        HasRunInput = Input.GetKey(KeyCode.LeftShift);

        // With no elapsed time, for example while paused, no movement is done and the position is
        // not republished. The run flag above still updates.
        if (Time.deltaTime == 0f) return;

        float horizontalInput = Input.GetAxis("Horizontal");
        float forwardInput = Input.GetAxis("Vertical");

        inputDirection = new Vector3(horizontalInput, 0f, forwardInput).normalized;

        // Input in other modes is left to the active controller, but the body's position is still
        // published every frame.
        if (CurInteractionMode == MyInteractionMode)
        {
            Move(Time.deltaTime);
            Look(Time.deltaTime);
            JumpAndGravity(Time.deltaTime);
        }

        playerModel.Position = charController.transform.position;
    }

    private void UpdateCursorState()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Cursor.lockState != CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
    }

    /// <summary>
    /// Sweeps a capsule shaped like the controller. With height 2 and radius 0.5, the end spheres
    /// sit 0.5 above and below the centre. The radius is shrunk by 0.015 so the cast does not begin
    /// already touching a surface, and the distance is extended by 0.025 so contact within that
    /// skin still counts as a hit.
    /// </summary>
    private bool PlayerCapsuleColliderCast(Vector3 direction, float distance, out RaycastHit hit, int layerMask)
    {
        Vector3 pointCenter = (charController.transform.position + charController.center);
        Vector3 point2 = pointCenter + charController.transform.up * ((charController.height / 2f) - charController.radius);
        Vector3 point1 = pointCenter - charController.transform.up * ((charController.height / 2f) - charController.radius);

        return Physics.CapsuleCast(point1, point2,
            radius: charController.radius - 0.015f,
            direction,
            out hit,
            maxDistance: distance + 0.015f + 0.010f,
            layerMask);
    }

    private void JumpAndGravity(float deltaTime)
    {
        jumpCooldownTimer.Tick(deltaTime);

        if (Input.GetKeyDown(KeyCode.Space) && jumpCooldownTimer.Expired && IsGrounded)
        {
            jumpCooldownTimer.Restart();
            // The launch speed reaching a given height is sqrt(2·h·g): with jumpHeight 1 and
            // gravity 9.8 this is about 4.43 m/s.
            verticalSpeed = Mathf.Sqrt(playerConfig.jumpHeight * -2f * Gravity);
        }

        // While grounded and not rising, the speed is pinned at a small downward value instead of
        // accumulating gravity, which keeps the controller pressed onto slopes and steps. A fresh
        // jump's positive speed skips this branch, so it still leaves the ground.
        if (IsGrounded && verticalSpeed <= 0f)
        {
            verticalSpeed = -5f;
        }
        else
        {
            verticalSpeed += Gravity * deltaTime;
        }

        Vector3 movement = Vector3.up * verticalSpeed * Time.deltaTime;
        charController.Move(movement);
    }

    /// <summary>
    /// Input is rotated by the body's yaw only, so pitch never makes the player walk into the floor
    /// or sky. Normalising gives full speed for any nonzero input, including diagonals.
    /// </summary>
    private void Move(float deltaTime)
    {
        // A visible cursor blocks movement, and the same check blocks looking in Look.
        if (Cursor.visible) return;

        float verticalInput = Input.GetAxis("Vertical");
        float horizontalInput = Input.GetAxis("Horizontal");

        Vector3 inputDirection = new Vector3(horizontalInput, 0f, verticalInput);

        Vector3 movement = (HorizontalRotation * inputDirection).normalized * MaxMoveSpeed;

        // The raw magnitude ranges from 0 up to about 1.41 for diagonals. It is stored
        // unnormalised.
        Speed = inputDirection.magnitude;

        Vector3 actualMovement = movement * deltaTime;
        charController.Move(actualMovement);
    }

    private void Look(float deltaTime)
    {
        if (Cursor.visible) return;

        RotateHorizontal(deltaTime);
        RotateVertical(deltaTime);
    }

    private void RotateHorizontal(float deltaTime)
    {
        float mouseXInput = Input.GetAxis("Mouse X");
        // Yaw uses the y component of rotationSpeedModifier, and pitch uses the x component.
        float horizontalRotation = mouseXInput * playerConfig.rotationSpeedModifier.y;
        transform.Rotate(Vector3.up, horizontalRotation);
    }

    private void RotateVertical(float deltaTime)
    {
        float mouseYInput = Input.GetAxis("Mouse Y");
        // Negated because a positive Euler x tilts the camera down, so moving the mouse up must
        // lower the pitch.
        float verticalRotation = -mouseYInput * playerConfig.rotationSpeedModifier.x;

        // Clamping to the pitch sector (±89 by default) keeps the camera short of straight up or
        // down, where it would flip over.
        CameraPitch = Mathf.Clamp(CameraPitch + verticalRotation, playerConfig.pitchSector.min, playerConfig.pitchSector.max);
        CameraRoot.transform.localRotation = Quaternion.Euler(CameraPitch, 0f, 0f);
    }

    /// <summary>
    /// Clears fall speed and pitch so the player arrives at rest and looking level.
    /// </summary>
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        verticalSpeed = 0f;
        CameraPitch = 0f;

        charController.transform.position = position;
        // Only yaw is kept from the requested rotation, so the body stays upright.
        rotation = Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
        charController.transform.rotation = rotation;
        // Hands the new pose to the controller before its next Move.
        Physics.SyncTransforms();

        ResetVerticalRotation();
    }

    /// <summary>
    /// Zeroes the pitch and, if the body's up has tilted away from world up, applies the smallest
    /// rotation that brings it back. Because the pitch is zeroed first, Up reflects the body alone.
    /// </summary>
    private void ResetVerticalRotation()
    {
        CameraPitch = 0f;

        bool shouldResetVertRot = Vector3.Angle(Up, Vector3.up) > 0f;

        if (shouldResetVertRot)
        {
            Quaternion offsetRotation = Quaternion.FromToRotation(Up, Vector3.up);
            charController.transform.rotation = offsetRotation * charController.transform.rotation;
        }
    }
}
