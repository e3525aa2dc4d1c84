/*
 * Serializable submarine state: hull durability, depth, position and the current vertical control
 * input, with events for each change. Durability stays in 0…100, so destruction is exactly zero.
 * Damage and repair both go through methods that raise their events after the value has changed.
 * Depth is published from the rigidbody's y position, so depth rises as the submarine goes down.
 */
using System;
using UnityEngine;

[Serializable]
public class SubmarineModel
{
    public const float depthOffset = 1300f;
    public const float minDepth = 1300f;

    [SerializeField] private float hullDurability = 100f;
    [SerializeField] private float depth = minDepth;

    public Vector3 Position { get; set; }

    public float HullDurability
    {
        get => hullDurability;
        private set
        {
            // Because of this clamp, IsDestroyed can safely test for exactly 0.
            hullDurability = Mathf.Clamp(value, 0f, 100f);
        }
    }
    public bool IsDestroyed => HullDurability == 0f;
    public float Depth
    {
        get => depth;
        set
        {
            // DepthChanged fires on every assignment, even an unchanged one.
            depth = value;
            DepthChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    public float VerticalMoveInput { get; set; }

    public event EventHandler DepthChanged;
    public event EventHandler HullDurabilityChanged;
    public event EventHandler SubmarineDestroyed;
    public event EventHandler<DamageTakenArgs> DamageTaken;
    public event EventHandler HullDurabilityRestored;

    public SubmarineModel()
    {
        depth = minDepth;
    }

    public void TakeDamage(float damage, bool isEnemyAttack)
    {
        float currentHullDurability = HullDurability;
        HullDurability -= Mathf.Abs(damage);
        // This difference is negative or zero. At durability 5, a hit of 20 clamps to 0, so the
        // reported damage is -5 rather than -20.
        float actualTakenDamage = HullDurability - currentHullDurability;

        HullDurabilityChanged?.Invoke(this, EventArgs.Empty);
        DamageTaken?.Invoke(this, new DamageTakenArgs()
        {
            damage = actualTakenDamage,
            isEnemyAttack = isEnemyAttack
        });

        // Requiring positive durability before the hit means SubmarineDestroyed fires only on the
        // hit that reaches zero, not on later hits.
        if (IsDestroyed && currentHullDurability > 0f)
        {
            SubmarineDestroyed?.Invoke(this, EventArgs.Empty);
        }
    }

    public void RestoreHullDurability(float durabilityToRestore)
    {
        // The clamp caps the result at 100, yet both events fire even when the hull was already
        // full.
        HullDurability += Mathf.Abs(durabilityToRestore);
        HullDurabilityChanged?.Invoke(this, EventArgs.Empty);
        HullDurabilityRestored?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Callers pass the negated y, so y = 0 gives depth 1300 and y = -50 gives depth 1350.
    /// </summary>
    public float GetDepthByYPosition(float yPosition) => yPosition + depthOffset;

    public class DamageTakenArgs : EventArgs
    {
        public float damage;
        public bool isEnemyAttack;
    }
}
