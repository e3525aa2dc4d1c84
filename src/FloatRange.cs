/*
 * Serializable pair of float bounds, stored by the constructor as given.
 */
using UnityEngine;

[System.Serializable]
public struct FloatRange {
    [SerializeField]
    public float min;
    [SerializeField]
    public float max;
    public FloatRange(float min, float max) {
        this.min = min;
        this.max = max;
    }
}
