/*
 * Moves an enemy along a Dreamteck spline until it detects the player, then leaves the spline to
 * chase and attacks once in range. After the attack timer expires, it deals 101 damage to the
 * submarine. Detection needs the player inside this object's trigger and within a range given by
 * the distance to a far-point object, and the line of sight must not be blocked on the Default
 * layer. When the player is lost, the NPC projects its position onto the spline, moves back to
 * that point and resumes following. IsChasingPlayer turns true when a chase starts and is cleared
 * only by Restart.
 */
using Telranex;
using UnityEngine;
using Zenject;

public class Npc : MonoBehaviour
{
    public bool IsChasingPlayer { get; private set; } = false;

    [SerializeField] private float attackSoundDelay;
    [SerializeField] private float attackRange = 3.0f;
    [SerializeField] private float chaseSpeed = 50f;
    [SerializeField] private float reattachThreshold = 0.1f;
    [SerializeField] private float rotationSpeed = 90f;

    [SerializeField] private GameObject targetDetectorFarthestPointGo;

    [SerializeField] private AudioSource attackSound;

    private Timer attackAnimationTimer = new Timer(1);

    /// <summary>
    /// The player's position is taken to be the main camera's position.
    /// </summary>
    private Vector3 PlayerPosition => Camera.main.transform.position;

    private SubmarineModel submarineModel;
    private Dreamteck.Splines.SplineFollower splineFollower;
    private Animator animator;

    private bool isAttackAnimationPlaying = false;
    private bool isReturningToSpline = false;
    private float targetPercentOnSplineToReturn = 0f;

    private Vector3 prevPosition;
    private bool isPlayerInDetectionTrigger = false;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
        splineFollower = GetComponent<Dreamteck.Splines.SplineFollower>();
        animator = GetComponentInChildren<Animator>();
    }

    private void Start()
    {
        Restart();
    }

    public void Restart()
    {
        // Places the NPC at a random point along its spline and clears every chase, return and
        // attack flag, so the same NPC can start over.
        float randomPercent = Random.Range(0f, 1f);

        var sample = splineFollower.Evaluate(randomPercent);
        transform.position = sample.position;
        transform.rotation = sample.rotation;

        attackSound.Stop();
        splineFollower.follow = true;
        isReturningToSpline = false;
        isAttackAnimationPlaying = false;
        isPlayerInDetectionTrigger = false;

        attackAnimationTimer.Restart();
        IsChasingPlayer = false;
    }

    private void Update()
    {
        // Once an attack starts, detection is skipped and the NPC keeps closing in. The timer
        // ticks until it expires, damage is dealt once, and Update keeps returning early here
        // until Restart clears the flag.
        if (isAttackAnimationPlaying)
        {
            MoveToPlayer();

            if (false == attackAnimationTimer.Expired)
            {
                attackAnimationTimer.Tick(Time.deltaTime);

                if (attackAnimationTimer.Expired)
                {
                    KillPlayer();
                }
            }

            // Returning early also skips updating prevPosition for these frames.
            return;
        }
        else
        {
            if (DetectPlayer())
            {
                IsChasingPlayer = true;
                MoveToPlayer();
                AttackWhenPrepared();
            }
            else
            {
                // The projection happens only once per return, and ReturnToSpline then steps
                // toward that fixed point each frame.
                StartReturningToSpline();
                ReturnToSpline();
            }
        }

        prevPosition = transform.position;
    }

    private void KillPlayer()
    {
        // The damage is flagged as an enemy attack, which CrashSoundPlayer ignores.
        submarineModel.TakeDamage(101f, true);
    }

    private void AttackWhenPrepared()
    {
        if (Vector3.Distance(transform.position, PlayerPosition) < attackRange)
        {
            if (false == isAttackAnimationPlaying)
            {
                Attack();
            }
        }
    }

    private void MoveToPlayer()
    {
        if (splineFollower.follow)
        {
            splineFollower.follow = false;
        }
        // A return cut short by a new chase projects afresh when the player is lost again.
        isReturningToSpline = false;

        // Aims for a point at 80% of attackRange from the player, which is inside attack range, so
        // AttackWhenPrepared can fire. With attackRange 3, the NPC stops 2.4 from the player.
        var targetPos = PlayerPosition - (PlayerPosition - transform.position).normalized * (attackRange * 0.8f);

        transform.position = Vector3.MoveTowards(
            transform.position,
            targetPos,
            Time.deltaTime * chaseSpeed);

        // 플레이어를 향한 회전
        var direction = PlayerPosition - transform.position;
        var targetRotation = Quaternion.LookRotation(direction.normalized);
        // Quaternion.Lerp clamps t to 1. With rotationSpeed 90 and a 0.016 s frame, t = 1.44, so
        // the NPC faces the target fully every frame.
        transform.rotation = Quaternion.Lerp(
            transform.rotation,
            targetRotation,
            rotationSpeed * Time.deltaTime);
    }

    private void StartReturningToSpline()
    {
        if (!splineFollower.follow && !isReturningToSpline)
        {
            // Projecting the current position gives the nearest spline percent, so the NPC rejoins
            // the spline at the point closest to where the chase ended.
            var projectResult = splineFollower.spline.Project(transform.position);
            targetPercentOnSplineToReturn = (float)projectResult.percent;
            isReturningToSpline = true;
        }
    }

    private void ReturnToSpline()
    {
        if (isReturningToSpline)
        {
            var spline = splineFollower.spline;
            var targetPos = spline.Evaluate(targetPercentOnSplineToReturn).position;

            transform.position = Vector3.MoveTowards(
                transform.position,
                targetPos,
                Time.deltaTime * chaseSpeed);

            // 스플라인 따라갈 때도 회전
            var direction = transform.position - prevPosition;
            var targetRotation = Quaternion.LookRotation(direction.normalized);
            transform.rotation = Quaternion.Lerp(
                transform.rotation,
                targetRotation,
                rotationSpeed * Time.deltaTime);

            // Within reattachThreshold, the follower is moved to the projected percent before
            // following resumes, so it continues from where the NPC rejoined.
            if (Vector3.Distance(transform.position, targetPos) < reattachThreshold)
            {
                splineFollower.SetPercent(targetPercentOnSplineToReturn);
                splineFollower.follow = true;
                isReturningToSpline = false;
            }
        }
    }

    private bool DetectPlayer()
    {
        // 만약 플레이어가 길잃은 사람 기준 최원 목적지 거리보다 멀다면.
        if ((transform.position - PlayerPosition).IsLongerThan(GetDetectionRange()))
        {
            return false;
        }

        if (false == isPlayerInDetectionTrigger)
        {
            return false;
        }

        // 장애물 체크
        var layerMask = (1 << LayerMask.NameToLayer("Submarine")) | (1 << LayerMask.NameToLayer("Default"));
        // The ray is cast at the detection range and only against the Submarine and Default
        // layers. A miss or a Submarine hit counts as seen, and a Default hit counts as blocked.
        Physics.Raycast(transform.position, PlayerPosition - transform.position, out var hitInfo, GetDetectionRange(), layerMask);

        if (hitInfo.collider == null)
        {
            return true;
        }
        else if (hitInfo.collider != null && hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("Submarine"))
        {
            return true;
        }

        return false;
    }

    private float GetDetectionRange()
    {
        // The range moves with the NPC and the far-point object, so it changes if either one moves
        // relative to the other.
        return (transform.position - targetDetectorFarthestPointGo.transform.position).magnitude;
    }

    private void Attack()
    {
        animator.SetTrigger("Attack");
        // Setting this flag stops AttackWhenPrepared from starting the attack again and sends
        // Update into the attack branch.
        isAttackAnimationPlaying = true;
        attackAnimationTimer.Restart();
        attackSound.Stop();
        attackSound.PlayDelayed(attackSoundDelay);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Any collider entering or leaving sets or clears the flag, without checking which object
        // it is.
        isPlayerInDetectionTrigger = true;
    }

    private void OnTriggerExit(Collider other)
    {
        isPlayerInDetectionTrigger = false;
    }
}
