/*
 * Checks the transform's position against the screen rectangle from (0,0) to Screen width and
 * height, reading x and y as pixels.
 */
using UnityEngine;

public static class RectTransformExt
{
    public static bool IsCenterVisibleOnScreen(this RectTransform rectTransform)
    {
        var screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
        return screenBounds.Contains(rectTransform.position);
    }
}
