/*
 * Builds rotations that turn startDir toward endDir by at most rotAngle degrees. A non-positive
 * angle or already aligned directions give identity, and 180 or more gives the full from-to
 * rotation. The second overload takes rotAxis to settle the opposite-direction case, where the
 * turning plane is not unique.
 */
using UnityEngine;

namespace Telranex
{
    public static class QuaternionUtils
    {
        public static Quaternion GetRotation(Vector3 startDir, Vector3 endDir, float rotAngle)
        {
            if (rotAngle <= 0)
            {
                return Quaternion.identity;
            }

            startDir = startDir.normalized;
            endDir = endDir.normalized;
            // A dot product of about 1 means the directions already match, so there is nothing to
            // turn.
            if (Mathf.Approximately(Vector3.Dot(startDir, endDir), 1))
            {
                return Quaternion.identity;
            }

            // No two directions are more than 180 degrees apart, so this angle always reaches
            // endDir.
            if (rotAngle >= 180)
            {
                return Quaternion.FromToRotation(startDir, endDir);
            }

            // A magnitude delta of 0 keeps the unit length. With start forward, end right and
            // rotAngle 30, the target lies 30 degrees from forward toward right.
            var targetDirection = Vector3.RotateTowards(startDir, endDir, rotAngle * Mathf.Deg2Rad, 0);

            return Quaternion.FromToRotation(startDir, targetDirection);
        }

        public static Quaternion GetRotation(Vector3 startDir, Vector3 endDir, float rotAngle, Vector3 rotAxis)
        {
            if (rotAngle <= 0)
            {
                return Quaternion.identity;
            }

            startDir = startDir.normalized;
            endDir = endDir.normalized;
            Vector3 targetDirection;
            float cosAngle = Vector3.Dot(startDir, endDir);

            // When the directions are opposite, RotateTowards and FromToRotation have no single
            // plane to turn in, so rotAxis picks it.
            if (Mathf.Approximately(cosAngle, 1) || Mathf.Approximately(cosAngle, -1))
            {
                if (Mathf.Approximately(cosAngle, 1))
                {
                    return Quaternion.identity;
                }
                else if (Mathf.Approximately(cosAngle, -1))
                {
                    // Angles over 180 are clamped so this opposite case stops at a half turn.
                    rotAngle = Mathf.Clamp(rotAngle, 0, 180);
                    if (Mathf.Approximately(rotAngle, 180))
                    {
                        // At a full 180 this is the turn from looking along startDir to looking
                        // along -startDir, both with rotAxis as up.
                        return Quaternion.LookRotation(-startDir, rotAxis) * Quaternion.Inverse(Quaternion.LookRotation(startDir, rotAxis));
                    }
                    else
                    {
                        // A partial turn uses the Rotate extension with rotAxis, and the
                        // start-to-result pair is then expressed as a rotation.
                        targetDirection = startDir.Rotate(rotAngle, rotAxis);
                        return Quaternion.FromToRotation(startDir, targetDirection);
                    }
                }
            }

            if (rotAngle >= 180)
            {
                return Quaternion.FromToRotation(startDir, endDir);
            }

            // Directions not near parallel use the same capped turn as the first overload.
            targetDirection = Vector3.RotateTowards(startDir, endDir, rotAngle * Mathf.Deg2Rad, 0);
            return Quaternion.FromToRotation(startDir, targetDirection);
        }
    }
}
