// Small working replacement for UniTask: the async method builders for UniTask and UniTaskVoid.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// A class here, unlike UniTask's own method builders, which are structs, so every copy the
    /// generated state machine keeps refers to this one promise and box.
    /// </summary>
    public sealed class UniTaskMethodBuilder
    {
        readonly Promise promise = new Promise();
        IAsyncStateMachine box;

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder();

        public UniTask Task => new UniTask(promise);

        public void Start<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => promise.Complete(null);

        public void SetException(Exception exception) => promise.Complete(exception);

        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : INotifyCompletion where TSM : IAsyncStateMachine
        {
            awaiter.OnCompleted((box ??= stateMachine).MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted((box ??= stateMachine).MoveNext);
        }
    }

    /// <summary>Like UniTaskMethodBuilder, but a failure is logged since nobody awaits it.</summary>
    public sealed class UniTaskVoidMethodBuilder
    {
        // Later awaits run inside the boxed state machine's MoveNext, so the first box stays the live one.
        IAsyncStateMachine box;

        public static UniTaskVoidMethodBuilder Create() => new UniTaskVoidMethodBuilder();

        public UniTaskVoid Task => default;

        public void Start<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception) => Debug.LogException(exception);

        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : INotifyCompletion where TSM : IAsyncStateMachine
        {
            awaiter.OnCompleted((box ??= stateMachine).MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted((box ??= stateMachine).MoveNext);
        }
    }
}
