/*
 * Runs one thrown object's flight. Setup attaches a kinematic Rigidbody, Start releases it with an
 * initial velocity from zero scale, and the owner's repeated Update(deltaTime) calls apply gravity
 * by hand, grow the scale and check for the end. Collision events from ColliderEvents keep a count
 * of open contacts. When the body has moved, is touching something and has slowed, StopFlying
 * freezes it, and once scaling is done Complete reports success; a flight that runs too long is
 * completed with failure. Calls go Setup, then Start, then Update until the callback fires, and
 * Complete returns to Setuped so the object can be thrown again.
 */
using DG.Tweening;
using UnityEngine;

public class Dropping {
    public class SetupArgs {
        public bool  scaling         = true;
        public float scalingDuration = 1;
        public float gravity         = -9.8f;
        public ColliderEvents                                colliderEvents;
        public Collider                                      collider;
        public GameObject                                    gameObject;
        public Vector3                                       maxScale;
        public LayerMask                                     excludeLayers;
    }
    public delegate void DropHandler(bool success);
    /// <summary>
    /// None holds until the first Setup. Only Setuped accepts Start, and Flying and FlyEnding both
    /// count as started.
    /// </summary>
    private enum State {
        None,
        Setuped,
        Flying,
        FlyEnding
    }
    private Rigidbody rigidbody;
    
    private SetupArgs setupArgs;
    private State    curState;
    private float time;
    /// <summary>
    /// The value of time when StopFlying froze the body; IsFlyEnded compares time against it.
    /// </summary>
    private float flyEndTime;
    private DropHandler dropEndCallback;
    private const float averageSpeedFrameLifetime  = .5f;
    /// <summary>
    /// Speed threshold passed to IsShorterThan when deciding that a touching body has settled.
    /// </summary>
    private const float averageSpeedToStopFlying = 1f;
    /// <summary>
    /// Position at release; the settle check ignores the body until it has left this point, so a
    /// slow body touching something at release is not frozen straight away.
    /// </summary>
    private Vector3 startPosition;
    public bool IsStarted => (curState == State.Flying || curState == State.FlyEnding);
    /// <summary>
    /// Zero until the first Setup has added the Rigidbody.
    /// </summary>
    public Vector3 Velocity => rigidbody != null ? rigidbody.linearVelocity : Vector3.zero;
    private ColliderEvents ColliderEvents => setupArgs.colliderEvents;
    private Collider       Collider       => setupArgs.collider;
    private GameObject     GameObject     => setupArgs.gameObject;
    private float          ScalingDuration=> setupArgs.scalingDuration;
    private bool           UseScaling     => setupArgs.scaling;
    /// <summary>
    /// The sign is forced negative, so a gravity of 9.8 or -9.8 both pull down at 9.8 units per
    /// second squared.
    /// </summary>
    private float          Gravity        => -Mathf.Abs(setupArgs.gravity);
    private Transform      RootTransform =>GameObject.transform;
    private bool           HasCollisions =>  curCollisionsCount > 0;
    /// <summary>
    /// Raised on each CollisionStarted and lowered on each CollisionStopped, never below zero.
    /// </summary>
    private int curCollisionsCount;
    /// <summary>
    /// The Rigidbody and the collider's excludeLayers are set up only on the first call; later
    /// calls just replace the arguments and set the state to Setuped, and a call during a flight
    /// does so without invoking the drop callback.
    /// </summary>
    public void Setup(SetupArgs setupArgs)
    {
        this.setupArgs = setupArgs;
        curState             = State.Setuped;
        if(rigidbody == null)
        {
            rigidbody = GameObject.AddComponent<Rigidbody>();
            // Starts kinematic with gravity off: Start makes it dynamic, and UpdateGravity applies
            // gravity itself.
            rigidbody.isKinematic           = true;
            rigidbody.interpolation         = RigidbodyInterpolation.None;
            rigidbody.useGravity            = false;
            rigidbody.constraints           = RigidbodyConstraints.FreezeRotation;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            if(setupArgs.excludeLayers != 0)
            {
                Collider.excludeLayers = setupArgs.excludeLayers;
            }
            else
            {
                Collider.excludeLayers = 0;
            }
        }
    }
    /// <summary>
    /// Refused with endCallback(false) unless the state is Setuped, so a second Start during a
    /// flight leaves the running callback in place. The force argument is written straight into
    /// linearVelocity, so it acts as the launch velocity.
    /// </summary>
    public void Start(Vector3 force, DropHandler endCallback)
    {
        if(curState != State.Setuped)
        {
            endCallback?.Invoke(false);
            return;
        }
        time          = 0;
        dropEndCallback = endCallback;
        // Zero scale is the starting point of the grow-in that UpdateScale drives from time 0.
        RootTransform.localScale = Vector3.zero;
        // Complete removes these handlers again.
        ColliderEvents.CollisionStarted  += OnCollisionEnter;
        ColliderEvents.CollisionStopped +=  OnCollisionExited;
        Collider.enabled          = true;
        rigidbody.isKinematic    = false;
        rigidbody.interpolation  = RigidbodyInterpolation.Interpolate;
        rigidbody.linearVelocity = force;
        startPosition = rigidbody.transform.position;
        curState         = State.Flying;
    }
    private void OnCollisionEnter(object sender, Collision collision)
    {
        curCollisionsCount++;
    }
    private void OnCollisionExited(object sender, Collision collision)
    {
        // Clamped so an exit without a matching counted enter leaves the count at zero instead of
        // going negative.
        curCollisionsCount = Mathf.Clamp(curCollisionsCount - 1,0, int.MaxValue);
    }
    private void ProcessCollision(Collision collision)
    {
        if(curState == State.Flying && Vector3.Dot(rigidbody.linearVelocity.normalized, Vector3.up) <= 0)
        {
            for(int i =0; i < collision.contactCount; i++)
            {
                if(Vector3.Angle(collision.GetContact(i).normal,Vector3.up) < 90)
                {
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Disabling the collider stops contact reports, so the count is zeroed by hand, and kinematic
    /// mode keeps physics from moving the frozen body.
    /// </summary>
    private void StopFlying()
    {
        Collider.enabled = false;
        curCollisionsCount = 0;
        rigidbody.linearVelocity = Vector3.zero;
        rigidbody.isKinematic   = true;
        curState                = State.FlyEnding;
        flyEndTime              = time;
    }
    
    /// <summary>
    /// Ignored unless a flight is running, so the callback fires only once per Start.
    /// </summary>
    public void Complete(bool success)
    {
        if(curState != State.Flying && curState != State.FlyEnding)
        {
            return;
        }
        ColliderEvents.CollisionStarted -= OnCollisionEnter;
        ColliderEvents.CollisionStopped -= OnCollisionExited;
        if(Collider.enabled)
        {
            Collider.enabled = false;
        }
        rigidbody.isKinematic = true;
        if(rigidbody.interpolation != RigidbodyInterpolation.None)
        {
            rigidbody.interpolation = RigidbodyInterpolation.None;
        }
        time         = 0;
        // The disabled collider reports no more exits, so the next throw starts untouched.
        curCollisionsCount = 0;
        curState        = State.Setuped;
        // The callback is cleared before it runs, so a callback that calls Start again keeps the
        // new callback that Start stores.
        var copyDropEndCallback = dropEndCallback;
        dropEndCallback = null;
        copyDropEndCallback?.Invoke(success);
    }
    /// <summary>
    /// Does nothing outside a flight or when deltaTime is zero, so a caller passing zero freezes
    /// gravity and scaling.
    /// </summary>
    public void Update(float deltaTime)
    {
        if(!((curState == State.Flying || curState == State.FlyEnding) && deltaTime != 0))
        {
            return;
        }
        // Checked before time advances, so with deltaTime 0.02 it fires on roughly the 251st call.
        // Only Flying times out; a body in FlyEnding waits for its scaling.
        if(curState == State.Flying && time >= 5f)
        {
            Complete(false);
            return;
        }
        time += deltaTime;
        // Settling is checked before gravity, so a body frozen in this call gets no more velocity
        // and can finish in the same call.
        StopFlyingDueToAverageSpeed();
        UpdateGravity(deltaTime);
        // Unity's Vector3 == tolerates a tiny difference, so a scale very close to maxScale counts
        // as reached.
        var isScaled = RootTransform.localScale == setupArgs.maxScale;
        if(!isScaled && UseScaling)
        {
            UpdateScale();
        }
        if(IsFlyEnded(isScaled))
        {
            Complete(true);
        }
    }
    /// <summary>
    /// A flying body is frozen only when all three hold: it has left startPosition, its velocity
    /// passes IsShorterThan(averageSpeedToStopFlying), and at least one contact is open.
    /// </summary>
    private void StopFlyingDueToAverageSpeed()
    {
        if(curState == State.Flying)
        {
            if(rigidbody.transform.position != startPosition &&
               rigidbody.linearVelocity.IsShorterThan(averageSpeedToStopFlying) && HasCollisions)
            {
                StopFlying();
            }
        }
    }
    private void UpdateGravity(float deltaTime)
    {
        if(curState == State.Flying)
        {
            // Example: Gravity -9.8 and deltaTime 0.02 take 0.196 off the vertical velocity each
            // call.
            rigidbody.linearVelocity += Vector3.up * Gravity * deltaTime;
        }
    }
    private void UpdateScale()
    {
        // Lerp clamps the ratio to 0..1, so with scalingDuration 1 a time of 0.25 gives a quarter
        // of maxScale and any time past 1 gives maxScale exactly.
        var normalizedTime = Mathf.Lerp(0, 1, time / ScalingDuration);
        RootTransform.localScale = setupArgs.maxScale * normalizedTime;
    }
    /// <summary>
    /// True only in FlyEnding, once scaling is finished or turned off and time has reached
    /// flyEndTime.
    /// </summary>
    private bool IsFlyEnded(bool isScaled)
    {
        if(curState == State.FlyEnding)
        {
            if(!isScaled && UseScaling)
            {
                return false;
            }
            if(time < flyEndTime)
            {
                return false;
            }
            return true;
        }
        return false;
    }
}
