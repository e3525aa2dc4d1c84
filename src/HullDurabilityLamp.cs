/*
 * Shows hull durability on a lamp by swapping the materials of one renderer. After Zenject injects
 * the shared SubmarineModel, Start caches the renderer's materials, paints the lamp once and
 * subscribes to HullDurabilityChanged. Each later change repaints it, and OnDestroy unsubscribes
 * so the model holds no reference to a destroyed lamp. Durability above 80 lights three green
 * segments, above 50 two yellow, and otherwise one red.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class HullDurabilityLamp : MonoBehaviour
{
    [SerializeField] private Renderer lampRenderer;

    [SerializeField] private Material greenMaterial;
    [SerializeField] private Material yellowMaterial;
    [SerializeField] private Material redMaterial;
    [SerializeField] private Material emptyMaterial;

    [SerializeField] private float mediumDamageThreshold = 80f;
    [SerializeField] private float heavyDamageThreshold = 50f;

    private SubmarineModel submarineModel;

    private Material[] lampMaterials;
    private List<Material> updatedMaterials = new List<Material>();
    private int lampsCount;

    private float HullDurability => submarineModel.HullDurability;

    [Inject]
    public void Construct(SubmarineModel submarineModel)
    {
        this.submarineModel = submarineModel;
    }

    private void Start()
    {
        lampMaterials = lampRenderer.materials;
        // lampsCount is the material count minus one.
        lampsCount = lampMaterials.Length - 1;
        UpdateColor();

        submarineModel.HullDurabilityChanged += SubmarineModel_HullDurabilityChanged;
    }

    private void OnDestroy()
    {
        submarineModel.HullDurabilityChanged -= SubmarineModel_HullDurabilityChanged;
    }

    private void SubmarineModel_HullDurabilityChanged(object sender, EventArgs e)
    {
        UpdateColor();
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Rebuilds a four-entry material list each time and assigns it in one SetMaterials call: three
    /// indicator segments followed by a fixed empty slot.
    /// </summary>
    private void UpdateColor()
    {
        // The list is reused across calls, so it must be emptied first or materials from the
        // previous call would pile up.
        updatedMaterials.Clear();

        // Both comparisons are strict. At exactly 80 the lamp shows yellow, and at exactly 50 it
        // shows red.
        if (HullDurability > mediumDamageThreshold)
        {
            updatedMaterials.Add(greenMaterial);
            updatedMaterials.Add(greenMaterial);
            updatedMaterials.Add(greenMaterial);
        }
        else if (HullDurability > heavyDamageThreshold)
        {
            updatedMaterials.Add(emptyMaterial);
            updatedMaterials.Add(yellowMaterial);
            updatedMaterials.Add(yellowMaterial);
        }
        else
        {
            updatedMaterials.Add(emptyMaterial);
            updatedMaterials.Add(emptyMaterial);
            updatedMaterials.Add(redMaterial);
        }

        // This fourth slot is emptyMaterial in every branch.
        updatedMaterials.Add(emptyMaterial);
        lampRenderer.SetMaterials(updatedMaterials);
    }
}
