/*
 * Drives an alarm lamp from NPC chase state. Each frame Update checks whether any Npc collected at
 * Start is chasing the player, and it acts only when that flag changes: on true, StartAlert
 * switches to the alert material and runs an endless yoyo blink of light intensity and range, and
 * on false, RestoreAlertStateInstantly kills the tweens and resets the light, material and sound.
 * A hull-restore event from the injected SubmarineModel also snaps the lamp back to its idle
 * state.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using Zenject;

public class AlertLamp : MonoBehaviour
{
    [SerializeField] private FloatRange lightIntensityRange = new FloatRange(8f, 20f);
    [SerializeField] private FloatRange lightRange = new FloatRange(14f, 25f);
    [SerializeField] private float blinkDuration = 1f;
    [SerializeField] private Ease easeType = Ease.InOutSine;

    [SerializeField] private Light alertLight;
    [SerializeField] private Renderer lampRenderer;
    [SerializeField] private Material alertMaterial;
    [SerializeField] private Material noAlertMaterial;
    [SerializeField] private AudioSource alertSound;

    private SubmarineModel submarineModel;

    private float _initialIntensity;
    private float _initialRange;
    private Tween _blinkTween;
    private Tween _restoreTween;
    private bool prevNeedAlert;

    private int _stepCount = 0;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
    }

    private void Start()
    {
        // Both baselines are fixed at zero, so every restore leaves the light at zero intensity
        // and zero range, whatever the scene set them to.
        _initialIntensity = 0;
        _initialRange = 0;

        RestoreAlertStateInstantly();

        // Only NPCs active when Start runs are collected, and Update scans this list every frame.
        npcs = FindObjectsByType<Npc>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).ToList();

        submarineModel.HullDurabilityRestored += SubmarineModel_HullDurabilityRestored;
    }

    private void OnDestroy()
    {
        submarineModel.HullDurabilityRestored -= SubmarineModel_HullDurabilityRestored;
    }

    private void SubmarineModel_HullDurabilityRestored(object sender, System.EventArgs e)
    {
        RestoreAlertStateInstantly();
    }

    private System.Collections.Generic.List<Npc> npcs;

    private void Update()
    {
        var needAlert = npcs.Any(x => x.IsChasingPlayer);
        // Reacting only to a change keeps the blink from restarting every frame. For example,
        // false then true starts the alert once, and it keeps running while the flag stays true.
        if (needAlert != prevNeedAlert)
        {
            if (needAlert)
            {
                StartAlert();
            }
            else
            {
                RestoreAlertStateInstantly();
            }
        }

        prevNeedAlert = needAlert;
    }

    public void StartAlert()
    {
        _blinkTween?.Kill();
        _restoreTween?.Kill();

        lampRenderer.material = alertMaterial;

        // Each tween runs from min to max in half of blinkDuration, so one up-and-down yoyo pass
        // takes the full blinkDuration. With the defaults, intensity goes 8 to 20 in 0.5 s.
        var intensityTween = DOTween.To(() => lightIntensityRange.min, val => alertLight.intensity = val, lightIntensityRange.max, blinkDuration / 2);
        var rangeTween = DOTween.To(() => lightRange.min, val => alertLight.range = val, lightRange.max, blinkDuration / 2);

        _blinkTween = DOTween.Sequence()
            .Join(intensityTween)
            .Join(rangeTween)
            .SetEase(easeType)
            .SetLoops(-1, LoopType.Yoyo)
            .OnStepComplete(() =>
            {
                _stepCount++;
                // A yoyo step is one half pass, so playing on even counts sounds once per full
                // blink cycle, which is 1 s with the defaults.
                if (_stepCount % 2 == 0)
                {
                    PlayAlertSound();
                }
            });

        // Plays at once so the first cycle is not silent before the first even step.
        PlayAlertSound();
    }

    private void PlayAlertSound()
    {
        if (alertSound != null && alertSound.clip != null)
        {
            alertSound.PlayOneShot(alertSound.clip);
        }
    }

    /// <summary>
    /// Fades only the light intensity back to the baseline over restoreDuration. Range and material
    /// stay as the blink left them.
    /// </summary>
    public void StopAlertAndRestore(float restoreDuration = 0.5f)
    {
        _blinkTween?.Kill();
        _blinkTween = null;

        _restoreTween?.Kill();
        _restoreTween = DOTween.To(() => alertLight.intensity, val => alertLight.intensity = val, _initialIntensity, restoreDuration)
            .SetEase(Ease.OutSine);

        if (alertSound != null)
        {
            alertSound.Stop();
        }
    }

    public void RestoreAlertStateInstantly()
    {
        _blinkTween?.Kill();
        _restoreTween?.Kill();

        lampRenderer.material = noAlertMaterial;

        // Clearing the counter keeps the next alert's sound on the same every-second-step rhythm.
        _stepCount = 0;

        alertLight.intensity = _initialIntensity;
        alertLight.range = _initialRange;

        if (alertSound != null)
        {
            alertSound.Stop();
        }
    }
}
