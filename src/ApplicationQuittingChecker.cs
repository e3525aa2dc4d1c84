/*
 * Exposes a static flag that becomes true once Unity raises Application.quitting;
 * RuntimeInitializeOnLoadMethod subscribes the handler automatically at load.
 */
using UnityEngine;

public class ApplicationQuittingChecker
{
    public static bool IsQuitting { get; private set; }
    
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        Application.quitting += OnApplicationQuitting;
    }

    private static void OnApplicationQuitting()
    {
        IsQuitting = true;
    }
}
