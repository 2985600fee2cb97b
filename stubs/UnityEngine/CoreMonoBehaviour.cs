// Stand-in for the Unity engine (UnityEngine): script components, their messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
        internal int doneAtFrame = -1;
        protected internal void Finish() { isDone = true; }
        /// <summary>An operation that is done on the next frame.</summary>
        internal static AsyncOperation DoneNextFrame() { var op = new AsyncOperation { doneAtFrame = Time.frameCount + 1 }; EngineLoop.Track(op); return op; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        // Runs the routine until it yields something to wait for.
        internal void Step()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }

        internal bool Ready(bool endOfFrame)
        {
            object w = waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();


        internal bool CallByName(string methodName, object arg)
        {
            MethodInfo m = FindMethod(GetType(), methodName, arg == null ? 0 : 1) ?? FindMethod(GetType(), methodName, 0);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try
            {
                object r = m.Invoke(this, args);
                if (r is IEnumerator e) StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static MethodInfo FindMethod(Type t, string name, int argCount)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
                if (m != null) return m;
            }
            return null;
        }

        internal void Message(string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(GetType(), name, hasArg ? 1 : 0);
            if (m == null) return;
            try
            {
                object r = m.Invoke(this, hasArg ? new[] { arg } : null);
                if (r is IEnumerator e && owner.activeInHierarchy) StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal override void BecameActive()
        {
            if (!awoken) { awoken = true; Message("Awake"); }
            if (enabled && !destroyed && owner.activeInHierarchy) Message("OnEnable");
        }

        internal override void BecameInactive()
        {
            if (!awoken) return;
            if (enabled) Message("OnDisable");
            StopAllCoroutines();
        }

        internal override void OnEnabledChanged(bool enabledNow) => Message(enabledNow ? "OnEnable" : "OnDisable");

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Begin((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            coroutines.Add(c);
            c.Step();
            if (c.done) coroutines.Remove(c);
            return c;
        }

        public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) Stop(c); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToList()) Stop(c); }

        void Stop(Coroutine c) { c.done = true; coroutines.Remove(c); }
    }
}
