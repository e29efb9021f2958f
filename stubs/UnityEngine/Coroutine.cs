// Stand-in for UnityEngine coroutines (Unity engine): Coroutine and the yield instructions src uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { None, Frame, Seconds, Fixed, Routine, Async }

        internal static readonly List<Coroutine> running = new List<Coroutine>();
        static long stamps;

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Wait wait;
        object waitOn;
        float resumeAt;
        int yieldFrame;
        long stamp;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            running.Add(this);
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
            owner.coroutines.Remove(this);
        }

        internal static long NextStamp() { return ++stamps; }

        // Resumes the coroutine if what it waits for is ready at this point of the frame (fixed: the fixed-step pass).
        internal void Poll(bool fixedPass, long passStamp)
        {
            if (done || stamp >= passStamp) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            bool ready;
            switch (wait)
            {
                case Wait.Fixed: ready = fixedPass; break;
                case Wait.Frame: ready = !fixedPass && Time.frameCount > yieldFrame; break;
                case Wait.Seconds: ready = !fixedPass && Time.time >= resumeAt; break;
                case Wait.Routine: ready = !fixedPass && ((Coroutine)waitOn).done; break;
                case Wait.Async: ready = !fixedPass && ((AsyncOperation)waitOn).isDone; break;
                default: ready = !fixedPass; break;
            }
            if (ready) Step();
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineLoop.Report(e); Stop(); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                stamp = NextStamp();
                yieldFrame = Time.frameCount;
                waitOn = current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds w) { wait = Wait.Seconds; resumeAt = Time.time + w.seconds; }
                else if (current is WaitForFixedUpdate) wait = Wait.Fixed;
                else if (current is Coroutine c) wait = c.done ? Wait.None : Wait.Routine;
                else if (current is AsyncOperation) wait = Wait.Async;
                else wait = Wait.Frame;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        internal bool activationAllowed = true;

        internal virtual bool IsDone() { return done; }
        public bool isDone { get { return IsDone(); } }
        public float progress { get { return IsDone() ? 1f : progressValue; } }
        public bool allowSceneActivation { get { return activationAllowed; } set { activationAllowed = value; } }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        /// <summary>
        /// Returns the held reference at once, which stays null until it is set, whereas Unity,
        /// when this is read before the load is done, stalls until the asset is loaded.
        /// </summary>
        public Object asset { get { return loaded; } }
    }
}
