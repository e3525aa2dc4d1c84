/*
 * Rounds a float to a number of decimal digits through double Math.Round, and compares floats
 * within Mathf.Approximately's tolerance.
 */
using System;
using UnityEngine;

public static class FloatExt
{
    public static float Cutoff(this float value, int digits)
    {
        return (float)Math.Round(value, digits);
    }
    
    public static bool NearlyEqual(this float value, float otherValue)
    {
        return Mathf.Approximately(value, otherValue);
    }
}
