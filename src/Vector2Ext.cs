/*
 * Rotates a 2D vector by an angle in degrees, counterclockwise for positive angles: (1,0) turned
 * 90 gives about (0,1).
 */
using UnityEngine;

public static class Vector2Ext
{
    public static Vector2 Rotate(this Vector2 source, float angle)
    {
        return new Vector2 (
            source.x * Mathf.Cos(Mathf.Deg2Rad * angle) - source.y * Mathf.Sin(Mathf.Deg2Rad * angle),
            source.x * Mathf.Sin(Mathf.Deg2Rad * angle) + source.y * Mathf.Cos(Mathf.Deg2Rad * angle)
        );
    }
}
