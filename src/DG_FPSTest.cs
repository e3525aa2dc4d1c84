/*
 * Every frame sets the target frame rate to targetFPS plus a random 0 to spread, truncated to an
 * integer, with a randomly chosen sign.
 */
using UnityEngine;

public class DG_FPSTest: MonoBehaviour
{
    [SerializeField]
    private int targetFPS = 30;
    [SerializeField]
    private int spread = 10;

    private void Update()
    {
        Application.targetFrameRate = (int)(targetFPS + UnityEngine.Random.Range(0f, spread)) * (int)Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
    }
}
