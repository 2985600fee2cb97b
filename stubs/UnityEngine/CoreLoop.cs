// Stand-in for the Unity engine (UnityEngine): the frame loop, game time and the console log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: runs frames, sends application messages, resets between runs.</summary>
    public static class EngineLoop
    {
        /// <summary>Seconds a frame lasts: 1/30; a test may lengthen it to play a device that runs slower. Reset restores it.</summary>
        public static float FrameTime = 1f / 30f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly HashSet<string> placeholdersLogged = new HashSet<string>();
        /// <summary>Called at the end of each frame and on Reset by parts of the stand-ins that keep per-frame state.</summary>
        internal static event Action FrameEnded;
        internal static event Action ResetDone;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static List<GameObject> AllGameObjects() => objects.Where(o => !o.destroyed).ToList();
        internal static void Track(AsyncOperation op) => operations.Add(op);

        internal static void LogPlaceholder(string what)
        {
            if (placeholdersLogged.Add(what)) Debug.Log("[engine] blank placeholder for absent content: " + what);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (destroyQueue.Any(d => ReferenceEquals(d.obj, obj) && d.at <= Time.time + t)) return;
            destroyQueue.Add((obj, Time.time + Math.Max(0, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) go.Deactivated();
                    DestroyTree(go);
                    go.transform.SetParentRaw(null);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy && mb.enabled && mb.awoken) mb.Message("OnDisable");
                    if (c is MonoBehaviour m2) { m2.StopAllCoroutines(); if (m2.awoken) m2.Message("OnDestroy"); }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb.awoken) mb.Message("OnDestroy"); }
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>A scene load: every root object not kept with DontDestroyOnLoad is destroyed.</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in AllGameObjects())
                if (go.transform.parent == null && !go.dontDestroyOnLoad) ScheduleDestroy(go, 0);
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => b && b.enabled).ToList();

        public static void RunFrame()
        {
            Time.Advance();
            foreach (AsyncOperation op in operations.ToArray())
                if (op.doneAtFrame >= 0 && Time.frameCount >= op.doneAtFrame) { operations.Remove(op); op.Finish(); }
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b && b.isActiveAndEnabled) { b.started = true; b.Message("Start"); }
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b && b.isActiveAndEnabled) b.Message("Update");
            RunCoroutines(false);
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b && b.isActiveAndEnabled) b.Message("LateUpdate");
            // The immediate-mode GUI draws nothing, so OnGUI runs only for a frame's click (its mouse event).
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
                foreach (MonoBehaviour b in Behaviours())
                    if (b.started && b && b.isActiveAndEnabled) b.Message("OnGUI");
            RunCoroutines(true);
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); if (!d.obj.destroyed) DestroyNow(d.obj); }
            FrameEnded?.Invoke();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (GameObject go in AllGameObjects())
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                    foreach (Coroutine c in b.coroutines.ToArray())
                    {
                        if (c.done || !b) continue;
                        if (c.Ready(endOfFrame)) c.Step();
                        if (c.done) b.coroutines.Remove(c);
                    }
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));

        /// <summary>Runs frames until the condition holds or the seconds run out; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime);
            for (int i = 0; i < n; i++) { if (condition()) return true; RunFrame(); }
            return condition();
        }

        public static void SendApplicationPause(bool paused) { foreach (MonoBehaviour b in Behaviours()) b.Message("OnApplicationPause", paused, true); }
        public static void SendApplicationFocus(bool focus) { foreach (MonoBehaviour b in Behaviours()) b.Message("OnApplicationFocus", focus, true); }

        /// <summary>Destroys every object and sets time back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) { DestroyTree(go); }
            objects.Clear();
            destroyQueue.Clear();
            operations.Clear();
            placeholdersLogged.Clear();
            Debug.Lines.Clear();
            Time.ResetClock();
            FrameTime = 1f / 30f;
            ResetDone?.Invoke();
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            // Every frame lasts exactly FrameTime, scaled by timeScale. Unity instead measures the
            // real time between frames, so deltaTime here never varies with load.
            deltaTime = EngineLoop.FrameTime * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void ResetClock()
        {
            timeScale = 1f; time = 0; deltaTime = 0; frameCount = 0;
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged since the last reset, for the host and tests to read.</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>
        /// The level is only a text prefix on a line written to standard output. Unity keeps the
        /// log type apart from the message text.
        /// </summary>
        static void Write(string level, object message)
        {
            string line = level + (message ?? "Null");
            lock (Lines) Lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }
}
