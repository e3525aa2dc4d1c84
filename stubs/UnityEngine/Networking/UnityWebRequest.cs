// Stand-in for Unity's engine (not Unity's code): web requests sent for real with HttpClient, finished on the player loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private static readonly List<UnityWebRequest> running = new List<UnityWebRequest>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly HttpMethod method;
        private Task<Result> task;
        private UnityWebRequestAsyncOperation operation;

        static UnityWebRequest()
        {
            PlayerLoop.FrameUpdate += FinishCompleted;
            PlayerLoop.Resetting += () => new List<UnityWebRequest>(running).ForEach(x => x.Dispose());
        }

        private UnityWebRequest(string url, HttpMethod method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public Result result { get; private set; }

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, HttpMethod.Head);

        /// <summary>Starts the request; the operation's isDone turns true in the first frame after the response arrives.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // No check refuses a second call here: it starts another task and adds the request to
            // the running list again. Unity throws InvalidOperationException when a request is
            // sent twice.
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            task = Task.Run(Send);
            running.Add(this);
            return operation;
        }

        private async Task<Result> Send()
        {
            try
            {
                using var response = await client.SendAsync(new HttpRequestMessage(method, url), cancel.Token);
                return response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                return Result.ConnectionError;
            }
        }

        private static void FinishCompleted()
        {
            foreach (var request in running.ToArray())
            {
                if (request.task.IsCompleted)
                {
                    request.Finish(request.task.Result);
                }
            }
        }

        private void Finish(Result value)
        {
            if (running.Remove(this))
            {
                result = value;
                operation.isDone = true;
            }
        }

        /// <summary>Aborts a request still running, which then ends as a connection error.</summary>
        public void Dispose()
        {
            cancel.Cancel();
            Finish(Result.ConnectionError);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }
}
