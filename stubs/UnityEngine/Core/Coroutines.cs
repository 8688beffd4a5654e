// Stand-in for Unity's coroutine types (the engine can't be had here): YieldInstruction and its family,
// CustomYieldInstruction, AsyncOperation and Coroutine. A coroutine runs up to its first yield when started, then
// is resumed by Engine.Frame: after Update for null / WaitForSeconds (scaled time) / AsyncOperation / another
// Coroutine, at the end of the frame for WaitForEndOfFrame. A yielded IEnumerator (a nested routine or a
// CustomYieldInstruction) runs inside the coroutine until it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Counts the engine's unscaled time (the sum of frame deltas), so it follows the frames that were run.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtime + time;
        }

        public override bool keepWaiting => Time.realtime < until;
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        private float prog;
        private Action<AsyncOperation> handlers;

        public virtual bool isDone
        {
            get => done;
            protected set
            {
                if (done == value) return;
                done = value;
                if (!value) return;
                prog = 1f;
                var h = handlers;
                handlers = null;
                h?.Invoke(this);
            }
        }

        public virtual float progress
        {
            get => prog;
            protected set => prog = value;
        }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else handlers += value;
            }
            remove => handlers -= value;
        }

        internal void Finish() => isDone = true;
        internal void Progress(float value) => prog = value;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        private float until;
        private int frame;
        private bool atEnd;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Step()
        {
            frame = Time.frameCount;
            atEnd = Engine.inEndOfFrame;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (wait is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (wait is WaitForEndOfFrame) return endOfFrame && !(frame == Time.frameCount && atEnd);
            if (endOfFrame || frame == Time.frameCount) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
    }
}
