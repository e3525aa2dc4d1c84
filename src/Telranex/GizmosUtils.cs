/*
 * Draws an oriented, scaled cube gizmo on top of whatever gizmo transform is already set.
 */
using UnityEngine;

namespace Telranex
{
    public class GizmosUtils
    {
        public static void DrawCube(Vector3 position, Quaternion rotation, Vector3 scale, Color color, bool isWire = false)
        {
            // A unit cube drawn through this TRS matrix ends up centered at position, turned by
            // rotation and sized by scale.
            var stateMatrix = Matrix4x4.TRS(position, rotation, scale);

            var oldGizmosMatrix = Gizmos.matrix;
            // Multiplying keeps any transform the caller already applied. Restoring the saved
            // matrix afterwards keeps later gizmos unaffected. Gizmos.color is not restored and
            // stays set to color.
            Gizmos.matrix *= stateMatrix;
            Gizmos.color = color;
            if (!isWire)
            {
                Gizmos.DrawCube(Vector3.zero, Vector3.one);
            }
            else
            {
                Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
            }
            Gizmos.matrix = oldGizmosMatrix;
        }
    }
}
