/*
 * Damages the hull in random steps as the submarine descends. A threshold is set a random 15–30
 * depth units below the current depth. Each time depth passes it, a random 10–20 damage is applied
 * and a new threshold is measured from the depth at that moment. Rising never moves the threshold,
 * so returning to the same depth does not cause a second hit.
 */
using UnityEngine;
using Zenject;

public class SubmarinePressureController : MonoBehaviour
{
    [SerializeField] private FloatRange depthDeltaForPressureDamage = new FloatRange(15f, 30f);
    [SerializeField] private FloatRange pressureDamage = new FloatRange(10f, 20f);
    
    private SubmarineModel submarineModel;

    private float nextDepthThresholdForPressureDamage;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
    }

    private void Start()
    {
        SetNextThresholdForPressureDamage();
    }

    private void Update()
    {
        if (submarineModel.Depth > nextDepthThresholdForPressureDamage)
        {
            TakePressureDamage();
            // At most one hit per frame: after a large drop, the next threshold starts from the
            // current depth, not from the old threshold.
            SetNextThresholdForPressureDamage();
        }
    }

    private void TakePressureDamage()
    {
        float damage = Random.Range(pressureDamage.min, pressureDamage.max);

        submarineModel.TakeDamage(damage, isEnemyAttack: false);
    }

    private void SetNextThresholdForPressureDamage()
    {
        // From a depth of 1300 and a roll of 20, the next hit comes past 1320.
        nextDepthThresholdForPressureDamage = submarineModel.Depth + Random.Range(depthDeltaForPressureDamage.min, depthDeltaForPressureDamage.max);
    }
}
