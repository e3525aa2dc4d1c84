/*
 * Sets the application's target frame rate once at start from the inspector value targetFps.
 */
using UnityEngine;

public class DG_UnlockFPS : MonoBehaviour
{
    public int targetFps = 60;

    private void Start()
    {
        Application.targetFrameRate = targetFps;
    }
}
