/*
 * Describes an upright cylinder whose axis runs along world Y through center and spans height/2
 * above and below it. Contains tests whether a point is inside it, and IntersectRay finds the
 * nearest distance along a ray to its curved side. Both depend on bottomY, which only the
 * constructor sets.
 */
using UnityEngine;

public struct BoundingCylinder
{
    public readonly Vector3 center;
    public readonly float radius;
    public readonly float height;

    /// <summary>
    /// Lowest y of the cylinder; it stays 0 in a default struct because only the constructor
    /// computes it.
    /// </summary>
    float bottomY;

    public BoundingCylinder(Vector3 center, float radius, float height)
    {
        this.center = center;
        this.radius = radius;
        this.height = height;

        bottomY = center.y - height / 2;
    }
    
    public bool Contains(Vector3 point)
    {
        Vector3 local = WorldToLocal(point);
        // The radial test uses the XZ offset from the center, while the height test checks the
        // point's world y against bottomY..bottomY+height.
        return local.x * local.x + local.z * local.z <= radius * radius && point.y >= bottomY && point.y <= bottomY + height;
    }

    Vector3 WorldToLocal(Vector3 position)
    {
        return position - center;
    }
    
    public bool IntersectRay(Ray ray, out float distance)
    {
        var rayOrigin = ray.origin;
        var rayDirection = ray.direction;

        float cx = center.x;
        float cz = center.z;

        // Coefficients of A t² + B t + C = 0 for the ray's XZ projection meeting the circle. E.g.
        // center at the origin, radius 1, height 2, and a ray from (-5,0,0) along +X give A=1,
        // B=-10, C=24; the roots are 6 and 4, so distance is 4.
        float A = rayDirection.x * rayDirection.x + (rayDirection.z) * (rayDirection.z);
        float B = 2 * (rayDirection.x * (rayOrigin.x - cx) + rayDirection.z * (rayOrigin.z - cz));
        float C = (rayOrigin.x - cx) * (rayOrigin.x - cx) + (rayOrigin.z - cz) * (rayOrigin.z - cz) - radius * radius;

        float discriminant = B * B - 4 * A * C;

        if (discriminant < 0)
        {
            distance = 0;
            return false;
        }
        // There are two solutions
        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        float t1 = (-B + sqrtDiscriminant) / (2 * A);
        float t2 = (-B - sqrtDiscriminant) / (2 * A);

        float h1 = rayOrigin.y + t1 * rayDirection.y;
        float h2 = rayOrigin.y + t2 * rayDirection.y;

        distance = float.MaxValue;
        bool result = false;
        
        // Both roots are checked, so the nearer one ahead of the origin and within the height
        // range is returned.
        if (t1 >= 0 && h1 >= bottomY && h1 <= bottomY + height)
        {
            if (t1 < distance)
            {
                distance = t1;
                result = true;
            }
        }
        if (t2 >= 0 && h2 >= bottomY && h2 <= bottomY + height)
        {
            if (t2 < distance)
            {
                distance = t2;
                result = true;
            }
        }
        
        if (result == true)
            return true;
        
        distance = 0;
        return false;

    }
}
