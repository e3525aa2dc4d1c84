// Small working replacement for UniTask: awaitable tasks run on the player-loop thread.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Shared completion state of one UniTask.</summary>
    sealed class Promise
    {
        internal bool done;
        internal Exception error;
        Action continuation;

        internal void Complete(Exception e)
        {
            done = true;
            error = e;
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }

        internal void OnCompleted(Action c)
        {
            if (done)
            {
                c();
            }
            else
            {
                // Continuations pile up, so one UniTask here can be awaited more than once,
                // whereas a UniTask instance in the library may be awaited only once.
                continuation += c;
            }
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Promise promise;

        internal UniTask(Promise promise)
        {
            this.promise = promise;
        }

        /// <summary>Resumes the awaiting method on the next player-loop frame (works at time scale 0).</summary>
        public static YieldAwaitable Yield() => default;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;

            internal Awaiter(Promise promise)
            {
                this.promise = promise;
            }

            public bool IsCompleted => promise == null || promise.done;

            public void GetResult()
            {
                if (promise?.error != null)
                {
                    ExceptionDispatchInfo.Capture(promise.error).Throw();
                }
            }

            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }
    }

    /// <summary>Fire-and-forget async return type; exceptions are logged.</summary>
    [AsyncMethodBuilder(typeof(UniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    /// <summary>
    /// There is no player-loop timing to choose: each yield resumes at the single frame point
    /// YieldQueue drains. UniTask's Yield takes a PlayerLoopTiming.
    /// </summary>
    public readonly struct YieldAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => YieldQueue.Enqueue(continuation);

            public void UnsafeOnCompleted(Action continuation) => YieldQueue.Enqueue(continuation);
        }
    }

    /// <summary>Continuations waiting for the next frame, run on PlayerLoop.FrameUpdate.</summary>
    static class YieldQueue
    {
        static List<Action> waiting = new List<Action>(), running = new List<Action>();

        static YieldQueue()
        {
            PlayerLoop.FrameUpdate += Drain;
            PlayerLoop.Resetting += () => waiting.Clear();
        }

        internal static void Enqueue(Action a) => waiting.Add(a);

        static void Drain()
        {
            (running, waiting) = (waiting, running);
            foreach (var a in running)
            {
                a();
            }
            running.Clear();
        }
    }
}
