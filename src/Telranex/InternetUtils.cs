/*
 * Internet connectivity checks: a blocking check that opens two sites and records how long each
 * took, and a coroutine that sends a HEAD request and reports the outcome through a callback. The
 * blocking check raises InternetConnectionChecked after every attempt and stores its timings in
 * static properties. A private WebClient subclass gives the blocking check its short per-request
 * timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
namespace Telranex
{
    public class InternetUtils : MonoBehaviour
    {
        public static event EventHandler InternetConnectionChecked;

        public static float LastUnitySitePingTime { get; private set; }
        public static float LastGoogleSitePingTime { get; private set; }

        /// <summary>
        /// Blocks the caller until both sites open or one fails. Returns true only if both streams
        /// open. Times are measured with realtimeSinceStartup, so they are in seconds.
        /// </summary>
        public static bool CheckConnection()
        {
            float startTimeSeconds = Time.realtimeSinceStartup;
            try
            {
                // The client's requests time out after 4000 ms, which bounds how long each open
                // can block.
                using (var webClient = new ShortTimeoutWebClient())
                using (var unityStream = webClient.OpenRead("http://unity3d.com"))
                {
                    LastUnitySitePingTime = Time.realtimeSinceStartup - startTimeSeconds;
                    startTimeSeconds = Time.realtimeSinceStartup;
                    using var googleStream = webClient.OpenRead("http://google.com");
                    LastGoogleSitePingTime = Time.realtimeSinceStartup - startTimeSeconds;
                    InternetConnectionChecked?.Invoke(null, EventArgs.Empty);
                    return true;
                }
            }
            catch
            {
                // On any exception, both times are set to the time since the last start mark.
                LastUnitySitePingTime = Time.realtimeSinceStartup - startTimeSeconds;
                LastGoogleSitePingTime = Time.realtimeSinceStartup - startTimeSeconds;
                InternetConnectionChecked?.Invoke(null, EventArgs.Empty);
                return false;
            }
        }

        /// <summary>
        /// Coroutine. timeout is in seconds, as UnityWebRequest.timeout expects. The callback runs
        /// after the request is disposed.
        /// </summary>
        public static IEnumerator CheckInternetConnectionAsync(Action<bool> endCallback, int timeout)
        {
            bool isOn = false;
            using (UnityWebRequest request = UnityWebRequest.Head("http://unity3d.com"))
            {
                request.timeout = timeout;

                yield return request.SendWebRequest();

                // A protocol or data-processing error still means the server answered, so it
                // counts as connected. Connection failures and timeouts count as offline.
                isOn = request.result == UnityWebRequest.Result.Success || request.result == UnityWebRequest.Result.DataProcessingError
                    || request.result == UnityWebRequest.Result.ProtocolError;
            }

            endCallback?.Invoke(isOn);
        }

        private class ShortTimeoutWebClient : System.Net.WebClient
        {
            protected override System.Net.WebRequest GetWebRequest(Uri address)
            {
                System.Net.WebRequest request = base.GetWebRequest(address);
                request.Timeout = 4000; // Милисекунды
                return request;
            }
        }
    }
}
