/*
 * Compares vector lengths with other vectors or with a scalar using squared magnitudes, which
 * avoids square roots, and adds an axis-angle rotation and a point-to-segment projection. The
 * IsBiggerThan and IsLowerThan overloads forward to IsLongerThan and IsShorterThan. Rotate writes
 * into one static matrix that every call shares.
 */
using UnityEngine;

public static class Vector3Ext
{
    public static bool IsShorterThan(this Vector3 vector, float value)
    {
        // Squaring the value drops its sign, so a limit of -2 behaves like 2.
        return vector.sqrMagnitude < (value * value);
    }
    
    public static bool IsLongerThan(this Vector3 vector, float value)
    {
        return vector.sqrMagnitude > (value * value);
    }
    
    public static bool IsShorterThan(this Vector3 vector, Vector3 other)
    {
        return vector.sqrMagnitude < other.sqrMagnitude;
    }
    
    public static bool IsLongerThan(this Vector3 vector, Vector3 other)
    {
        return vector.sqrMagnitude > other.sqrMagnitude;
    }
    
    public static bool IsBiggerThan(this Vector3 vector, Vector3 other)
    {
        return vector.IsLongerThan(other);
    }

    public static bool IsLowerThan(this Vector3 vector, Vector3 other)
    {
        return vector.IsShorterThan(other);
    }
    
    public static bool IsBiggerThan(this Vector3 vector, float value)
    {
        return vector.IsLongerThan(value);
    }
    
    public static bool IsLowerThan(this Vector3 vector, float value)
    {
        return vector.IsShorterThan(value);
    }

    static float[,] rotationMatrix = new float[3,3];
    
    /// <summary>
    /// Builds the axis-angle rotation matrix for an angle in degrees; it is a pure rotation only
    /// when the axis has unit length. E.g. (1,0,0) turned 90 degrees about (0,1,0) gives cos 0 and
    /// sin 1, so the result is (0,0,-1).
    /// </summary>
    public static Vector3 Rotate(this Vector3 vector, float angle, Vector3 axis)
    {
        float cosAngle = Mathf.Cos(Mathf.Deg2Rad * angle);
        float sinAngle = Mathf.Sin(Mathf.Deg2Rad * angle);

        float x = axis.x;
        float y = axis.y;
        float z = axis.z;
     
        rotationMatrix[0, 0] = cosAngle + (1 - cosAngle)*x*x;
        rotationMatrix[0, 1] = (1 - cosAngle)*x*y - sinAngle*z;
        rotationMatrix[0, 2] = (1 - cosAngle)*x*z + sinAngle*y;
     
        rotationMatrix[1, 0] = (1 - cosAngle)*y*x + sinAngle*z;
        rotationMatrix[1, 1] = cosAngle + (1 - cosAngle)*y*y;
        rotationMatrix[1, 2] = (1 - cosAngle)*y*z - sinAngle*x;
     
        rotationMatrix[2, 0] = (1 - cosAngle)*z*x - sinAngle*y;
        rotationMatrix[2, 1] = (1 - cosAngle)*z*y + sinAngle*x;
        rotationMatrix[2, 2] = cosAngle + (1 - cosAngle)*z*z;
     
        Vector3 result = Vector3.zero;
         
        result.x = rotationMatrix[0, 0] * vector.x + rotationMatrix[0, 1] * vector.y + rotationMatrix[0, 2] * vector.z;
        result.y = rotationMatrix[1, 0] * vector.x + rotationMatrix[1, 1] * vector.y + rotationMatrix[1, 2] * vector.z;
        result.z = rotationMatrix[2, 0] * vector.x + rotationMatrix[2, 1] * vector.y + rotationMatrix[2, 2] * vector.z;
     
        return result;
    }
    
    public static Vector3 ProjectOnLineSegment(this Vector3 sourcePosition, Vector3 lineSegmentPoint1, Vector3 lineSegmentPoint2)
    {
        Vector3 AB = lineSegmentPoint2 - lineSegmentPoint1;
         
        // This is the part of point 1 perpendicular to AB. Adding it to the source's projection
        // onto AB gives the closest point on the infinite line through both endpoints.
        Vector3 lineOffset = lineSegmentPoint1 - Vector3.Project(lineSegmentPoint1, AB);
         
        Vector3 result = Vector3.Project(sourcePosition, AB) + lineOffset;

        // A projection outside the box spanned by the endpoints lies beyond the segment, so the
        // nearer endpoint by squared distance is returned instead. E.g. endpoints (0,0,0) and
        // (10,0,0) with source (15,3,0) project to (15,0,0), and squared distances of 234 versus
        // 34 pick (10,0,0).
        if (result.x < Mathf.Min(lineSegmentPoint1.x, lineSegmentPoint2.x) || result.x > Mathf.Max(lineSegmentPoint1.x, lineSegmentPoint2.x) ||
            result.z < Mathf.Min(lineSegmentPoint1.z, lineSegmentPoint2.z) || result.z > Mathf.Max(lineSegmentPoint1.z, lineSegmentPoint2.z) ||
            result.y < Mathf.Min(lineSegmentPoint1.y, lineSegmentPoint2.y) || result.y > Mathf.Max(lineSegmentPoint1.y, lineSegmentPoint2.y))

        {
            float diff1 = (lineSegmentPoint1 - sourcePosition).sqrMagnitude;
            float diff2 = (lineSegmentPoint2 - sourcePosition).sqrMagnitude;

            if (diff1 < diff2)
            {
                return lineSegmentPoint1;
            }
            else
            {
                return lineSegmentPoint2;
            }
        }
        
        return result;
    }
}
