/*
 * Turns hard collisions into hull damage. Relative impact speeds below minimumSpeedThreshold are
 * ignored. Faster impacts are looked up on the damageBySpeed curve and applied to the shared
 * SubmarineModel.
 */
using UnityEngine;
using Zenject;

public class SubmarineHull : MonoBehaviour
{
    [SerializeField] private AnimationCurve damageBySpeed;

    [SerializeField] private float minimumSpeedThreshold = 2f;

    private SubmarineModel submarineModel;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
    }

    private void OnCollisionEnter(Collision collision)
    {
        float collisionSpeed = collision.relativeVelocity.magnitude;

        if (collisionSpeed < minimumSpeedThreshold) return;

        float damage = damageBySpeed.Evaluate(collisionSpeed);
        // TakeDamage uses the absolute value, so the curve's sign does not matter.
        submarineModel.TakeDamage(damage, isEnemyAttack: false);
    }
}
