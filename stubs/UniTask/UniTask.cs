// Stand-in for UniTask (Cysharp.Threading.Tasks): no registry serves it. async UniTask and
// UniTaskVoid methods run on the player-loop thread; their continuations run inside the frame loop
// when what they await ends: a tween completing or being killed, or a Delay on the game clock. An
// exception in a forgotten or void method is logged, never lost.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using DG.Tweening;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal sealed class Promise
    {
        internal bool done, forgotten;
        internal Exception error;
        internal IAsyncStateMachine machine;
        Action _continuation;

        /// <summary>
        /// Keeps every continuation it is given, and runs one at once if the task is already done,
        /// so a task may be awaited more than once here. Real UniTask allows one await per task and
        /// throws on a second.
        /// </summary>
        internal void OnCompleted(Action continuation)
        {
            if (done) continuation();
            else _continuation += continuation;
        }

        internal void Complete(Exception e = null)
        {
            done = true;
            error = e;
            // Logs any exception of a forgotten task, cancellations included. Real UniTask by
            // default passes unobserved exceptions to its scheduler, which drops
            // OperationCanceledException and logs the rest.
            if (e != null && forgotten) Debug.LogException(e);
            var c = _continuation;
            _continuation = null;
            c?.Invoke();
        }

        internal void Forget()
        {
            if (!done) forgotten = true;
            else if (error != null) Debug.LogException(error);
        }

        internal void Throw()
        {
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    public readonly struct UniTaskAwaiter : ICriticalNotifyCompletion
    {
        readonly Promise _promise;
        internal UniTaskAwaiter(Promise promise) => _promise = promise;
        public bool IsCompleted => _promise == null || _promise.done;
        public void GetResult() => _promise?.Throw();
        public void OnCompleted(Action continuation) => _promise.OnCompleted(continuation);
        public void UnsafeOnCompleted(Action continuation) => _promise.OnCompleted(continuation);
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise promise;
        internal UniTask(Promise promise) => this.promise = promise;
        public UniTaskAwaiter GetAwaiter() => new(promise);
        public void Forget() => promise?.Forget();

        static readonly List<(float end, Promise promise)> Timers = new();
        static UniTask() => PlayerLoop.OnUpdate += () =>
        {
            foreach (var timer in Timers.ToArray())
                if (Time.time >= timer.end - 1e-5f)
                {
                    Timers.Remove(timer);
                    timer.promise.Complete();
                }
        };

        public static UniTask Delay(TimeSpan delay)
        {
            var p = new Promise();
            Timers.Add((Time.time + (float)delay.TotalSeconds, p));
            return new UniTask(p);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise _promise;
        public static AsyncUniTaskMethodBuilder Create() => new() { _promise = new Promise() };
        public UniTask Task => new(_promise);
        public void Start<TMachine>(ref TMachine machine) where TMachine : IAsyncStateMachine => machine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine machine) { }
        public void SetResult() => _promise.Complete();
        public void SetException(Exception e) => _promise.Complete(e);

        public void AwaitOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : INotifyCompletion where TMachine : IAsyncStateMachine =>
            awaiter.OnCompleted((_promise.machine ??= machine).MoveNext);

        public void AwaitUnsafeOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : ICriticalNotifyCompletion where TMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted((_promise.machine ??= machine).MoveNext);
    }

    /// <summary>Runs like the UniTask builder; its exceptions are always logged.</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncUniTaskMethodBuilder _inner;

        public static AsyncUniTaskVoidMethodBuilder Create()
        {
            var builder = new AsyncUniTaskVoidMethodBuilder { _inner = AsyncUniTaskMethodBuilder.Create() };
            builder._inner.Task.promise.forgotten = true;
            return builder;
        }

        public UniTaskVoid Task => default;
        public void Start<TMachine>(ref TMachine machine) where TMachine : IAsyncStateMachine => machine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine machine) { }
        public void SetResult() => _inner.SetResult();
        public void SetException(Exception e) => _inner.SetException(e);

        public void AwaitOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : INotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitOnCompleted(ref awaiter, ref machine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : ICriticalNotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }

    public static class DOTweenAsyncExtensions
    {
        /// <summary>Ends when the tween completes or is killed.</summary>
        public static UniTask ToUniTask(this Tween tween)
        {
            var p = new Promise();
            if (tween.IsComplete) p.Complete();
            else tween.onEnd += () => p.Complete();
            return new UniTask(p);
        }

        public static UniTaskAwaiter GetAwaiter(this Tween tween) => tween.ToUniTask().GetAwaiter();
    }
}
