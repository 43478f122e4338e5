// Stand-in for the Unity engine: coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.rt + waitTime;
                if (Time.rt < until - 1e-6) return true;
                until = -1;
                return false;
            }
        }
    }

    /// <summary>
    /// Unity's AsyncOperation also has progress, priority and a completed event; this stub only
    /// tells whether the operation is done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        double until;
        int frame, serial;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal bool Ready => wait switch
        {
            WaitForEndOfFrame _ => false,
            Coroutine c => c.done,
            AsyncOperation op => op.isDone,
            WaitForSeconds _ => Time.frameCount > frame && Time.t >= until - 1e-6,
            _ => Time.frameCount > frame,
        };

        internal bool ReadyAtEndOfFrame => wait is WaitForEndOfFrame && serial < EngineHost.eofSerial;

        internal void Step()
        {
            wait = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineHost.Report(e); Kill(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    Kill();
                    foreach (var c in EngineHost.coroutines.ToArray()) if (!c.done && c.wait == this) c.Step();
                    return;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = y;
                frame = Time.frameCount;
                serial = EngineHost.eofSerial;
                if (y is WaitForSeconds w) until = Time.t + w.seconds;
                return;
            }
        }

        internal void Kill() { done = true; stack.Clear(); }
    }
}
