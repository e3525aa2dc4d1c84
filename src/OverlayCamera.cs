/*
 * Every LateUpdate, this object copies the main camera's pose, expressed in the submarine's local
 * space, and adds a shake offset. Damage events start a DOTween position shake on a helper object
 * created at Start. The helper's local position is the offset, and a hull restore or a finished
 * shake resets it to zero.
 */
using DG.Tweening;
using System;
using UnityEngine;
using Zenject;

public class OverlayCamera : MonoBehaviour
{
    // 흔들림 설정
    public float duration = 0.5f;
    public float strength = 1.5f;
    public int vibrato = 10;
    public float randomness = 90f;
    public bool fadeOut = true;

    private SubmarineModel submarineModel;
    private Transform submarineTransform; // 잠수함의 Transform
    private Transform mainCameraTransform;
    private GameObject shakeGo;

    private Tween shakeTween; // 흔들림 Tween

    [Inject]
    public void Construct([Inject(Id = "Submarine")] GameObject submarineGo, SubmarineModel submarineModel)
    {
        submarineTransform = submarineGo.transform;
        mainCameraTransform = Camera.main.transform;

        this.submarineModel = submarineModel;
    }

    private void Start()
    {
        // The helper sits under the same parent as this object, so its tweened local position
        // survives this transform being overwritten every frame.
        shakeGo = new GameObject("_Shake");
        shakeGo.transform.SetParent(transform.parent);
        shakeGo.transform.localPosition = Vector3.zero;

        submarineModel.DamageTaken += SubmarineModel_DamageTaken;
        submarineModel.HullDurabilityRestored += SubmarineModel_HullDurabilityRestored;
    }

    private void OnDestroy()
    {
        submarineModel.DamageTaken -= SubmarineModel_DamageTaken;
        submarineModel.HullDurabilityRestored -= SubmarineModel_HullDurabilityRestored;
    }

    private void SubmarineModel_DamageTaken(object sender, EventArgs e)
    {
        TriggerShake();
    }

    private void SubmarineModel_HullDurabilityRestored(object sender, EventArgs e)
    {
        shakeTween?.Kill();
        shakeGo.transform.localPosition = Vector3.zero;
    }

    private void LateUpdate()
    {
        UpdateTransform();
    }

    private void UpdateTransform()
    {
        // 카메라의 월드 위치와 회전을 잠수함의 로컬 좌표계로 변환
        transform.localPosition = submarineTransform.InverseTransformPoint(mainCameraTransform.position) + shakeGo.transform.localPosition;
        // Removes the submarine's world rotation from the camera's, leaving the camera's rotation
        // relative to the submarine.
        transform.localRotation = Quaternion.Inverse(submarineTransform.rotation) * mainCameraTransform.rotation;
    }

    public void TriggerShake()
    {
        // Killing the running shake first means a new hit restarts the shake instead of stacking a
        // second one.
        shakeTween?.Kill();

        // Kill does not run OnComplete, which is why the restore handler zeroes the offset itself.
        shakeTween = shakeGo.transform.DOShakePosition(duration, strength, vibrato, randomness, false, fadeOut)
            .OnComplete(() =>
            {
                shakeGo.transform.localPosition = Vector3.zero;
            });
    }
}
