/*
 * Converts a world position to GUI coordinates using the main camera.
 */
using UnityEngine;

namespace Telranex
{
    public static class GUIUtils
    {
        public static Vector2 WorldToGUIPoint(Vector3 position)
        {
            Vector3 point = CameraUtils.MainCamera.WorldToScreenPoint(position);
            // Screen space has its origin at the bottom left, while GUI space has it at the top
            // left, so y is flipped. The z depth is dropped by the Vector2 return.
            point.y = Screen.height - point.y;

            return point;
        }
    }
}
