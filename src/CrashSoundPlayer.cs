/*
 * Plays a crash sound whose volume scales with the damage whenever the submarine takes damage not
 * flagged as an enemy attack. It stops the sound when hull durability is restored to exactly 100.
 * The absolute damage is mapped linearly into volumeRange and reaches the top of that range at
 * damageToMaxVolume.
 */
using System;
using UnityEngine;
using Zenject;

public class CrashSoundPlayer : MonoBehaviour
{
    [SerializeField] private float damageToMaxVolume = 20f;
    [SerializeField] private FloatRange volumeRange = new FloatRange(0.1f, 1f);

    private SubmarineModel submarineModel;
    private AudioSource audioSource;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
    }

    private void Start()
    {
        // The first AudioSource on this object or its children is used for every play and stop.
        audioSource = GetComponentInChildren<AudioSource>();

        submarineModel.DamageTaken += SubmarineModel_DamageTaken;
        submarineModel.HullDurabilityRestored += SubmarineModel_HullDurabilityRestored;
    }

    private void OnDestroy()
    {
        submarineModel.DamageTaken -= SubmarineModel_DamageTaken;
        submarineModel.HullDurabilityRestored -= SubmarineModel_HullDurabilityRestored;
    }

    private void SubmarineModel_DamageTaken(object sender, SubmarineModel.DamageTakenArgs e)
    {
        if (e.isEnemyAttack)
        {
            return;
        }

        // 데미지 양 계산
        float damageAmount = Mathf.Abs(e.damage);

        // 데미지 양에 따른 볼륨 계산 (선형 보간)
        float normalizedDamage = Mathf.InverseLerp(0, damageToMaxVolume, damageAmount);
        // Example with the defaults: damage 10 gives 10/20 = 0.5, and volume = 0.1 + 0.5 × 0.9 =
        // 0.55. Any damage of 20 or more gives 1.
        float volume = Mathf.Lerp(volumeRange.min, volumeRange.max, normalizedDamage);

        audioSource.volume = volume;

        // 기존 소리 즉시 종료 후 새로 재생
        audioSource.Stop();
        audioSource.Play();
    }

    private void SubmarineModel_HullDurabilityRestored(object sender, EventArgs e)
    {
        // A restore that ends below 100 leaves a playing crash sound untouched.
        if(submarineModel.HullDurability == 100)
        {
            audioSource.Stop();
        }
    }
}
