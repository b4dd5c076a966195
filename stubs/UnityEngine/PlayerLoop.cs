// Stand-in for the Unity engine's player loop, clock, coroutines and console (Time, Coroutine, WaitUntil,
// WaitForSecondsRealtime, Debug, Application.logMessageReceived). PlayerLoop is the stand-in's own driver:
// the host runs the game's frames with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds, and realtimeSinceStartup advances by it each frame, so a
        /// WaitForSecondsRealtime lasts a set number of frames; in Unity both values come from
        /// measured time.
        /// </summary>
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitFor;
        internal bool done;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }

    // Stand-in only: runs frames as Unity's player loop does (Awake of newly active objects, Start before the
    // first Update, Update, then coroutines), on a clock that advances a fixed deltaTime a frame.
    public static class PlayerLoop
    {
        private static readonly List<Coroutine> routines = new List<Coroutine>();

        public static int RunningCoroutines => routines.Count;

        public static void Frame()
        {
            Time.frameCount++;
            Time.realtimeSinceStartup += Time.deltaTime;
            var waiting = routines.ToList();
            var behaviours = Object.live.OfType<MonoBehaviour>().Where(Runs).ToList();
            foreach (var b in behaviours) b.TryAwake();
            foreach (var b in behaviours.Where(b => !b.started && Runs(b))) { b.started = true; Call(b, "Start", null); }
            foreach (var b in behaviours.Where(b => b.started && Runs(b))) Call(b, "Update", null);
            foreach (var r in waiting) Step(r);
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        private static bool Runs(MonoBehaviour b) => b && b.gameObject.inScene && b.isActiveAndEnabled;

        // Finds a method by name as Unity does (private ones too) and calls it; an exception is logged and the loop goes on.
        internal static void Call(MonoBehaviour target, string methodName, object value)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                if (m == null) continue;
                try
                {
                    object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
                    if (result is IEnumerator routine) StartCoroutine(target, routine);
                }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            if (c.done) return;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { End(c); return; }
            if (c.waitFor is CustomYieldInstruction y && y.keepWaiting) return;
            if (c.waitFor is Coroutine inner && !inner.done) return;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { End(c); return; }
            object current = c.routine.Current;
            c.waitFor = current is IEnumerator nested && !(current is CustomYieldInstruction) ? StartCoroutine(c.owner, nested) : current;
        }

        private static void End(Coroutine c) { c.done = true; routines.Remove(c); }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string text, string stackTrace, LogType type) => logMessageReceived?.Invoke(text, stackTrace, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        private static void Write(LogType type, string text, string stackTrace)
        {
            Console.WriteLine("[" + type + "] " + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            Application.Log(text, stackTrace, type);
        }
    }
}
