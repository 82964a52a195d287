// Stand-in for UniTask (Cysharp.Threading.Tasks): a thin layer over System.Threading.Tasks. Delays follow the engine
// stand-in's clock (Time.time, or Time.unscaledTime when ignoring time scale): a hidden runner object checks the
// waits each frame as EngineLoop steps, and the awaiting code goes on inside that frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update,
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;

        public UniTask(Task task)
        {
            this.task = task;
        }

        /// <summary>
        /// Unlike UniTask, whose instances may be awaited only once, this one wraps a Task and can
        /// be awaited again.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(task ?? Task.CompletedTask);

        /// <summary>Lets the task run on unawaited; a failure is logged.</summary>
        public void Forget()
        {
            if (task == null) return;
            task.ContinueWith(t => Debug.LogException(t.Exception.InnerException ?? t.Exception),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>Completes once millisecondsDelay of game time has passed.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // The delayTiming argument is ignored here, and PlayerLoopTiming holds only Update,
            // unlike UniTask, which offers many loop timings; the wait is checked once a frame by
            // FrameRunner.Update.
            return new UniTask(FrameRunner.Wait(millisecondsDelay / 1000f, ignoreTimeScale, cancellationToken));
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter awaiter;

            public Awaiter(Task task)
            {
                awaiter = task.GetAwaiter();
            }

            public bool IsCompleted => awaiter.IsCompleted;
            public void GetResult() => awaiter.GetResult();
            public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
        }
    }

    /// <summary>Result of an async method run for its effect only; a failure is logged.</summary>
    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>The method already runs on its own; nothing is left to start.</summary>
        public void Forget()
        {
        }
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Awaits an engine operation (a web request, a scene load) until it is done.</summary>
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation operation)
        {
            var done = new TaskCompletionSource<bool>();
            operation.completed += _ => done.TrySetResult(true);
            return new UniTask(done.Task).GetAwaiter();
        }
    }

    /// <summary>Hidden object whose Update finishes the waits whose time has come.</summary>
    internal sealed class FrameRunner : MonoBehaviour
    {
        sealed class Pending
        {
            public float until;
            public bool unscaled;
            public CancellationToken token;
            public TaskCompletionSource<bool> source;
        }

        static FrameRunner instance;
        static readonly List<Pending> pending = new List<Pending>();

        static FrameRunner()
        {
            // When EngineLoop resets, pending waits are dropped without completing or being
            // cancelled, so code awaiting them does not resume; nothing in UniTask works this way.
            EngineLoop.OnReset += () => pending.Clear();
        }

        internal static Task Wait(float seconds, bool unscaled, CancellationToken token)
        {
            var p = new Pending
            {
                until = (unscaled ? Time.unscaledTime : Time.time) + seconds,
                unscaled = unscaled,
                token = token,
                source = new TaskCompletionSource<bool>(),
            };
            pending.Add(p);
            if (!instance)
            {
                var go = new GameObject("UniTask FrameRunner");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FrameRunner>();
            }
            return p.source.Task;
        }

        void Update()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (p.token.IsCancellationRequested)
                {
                    pending.Remove(p);
                    p.source.TrySetCanceled(p.token);
                }
                else if ((p.unscaled ? Time.unscaledTime : Time.time) >= p.until)
                {
                    pending.Remove(p);
                    p.source.TrySetResult(true);
                }
            }
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder builder;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception exception) => Debug.LogException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
