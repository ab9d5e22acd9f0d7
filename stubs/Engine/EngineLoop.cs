// Stand-in for the Unity player's frame loop: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy,
// coroutines and their yield instructions, Destroy at the end of the frame. EngineLoop.RunFrame and
// RunUntil are the one public call with which the host and the tests run frames; SetPaused sends OnApplicationFocus
// and OnApplicationPause when the app leaves and comes back.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs an action on the frame loop's thread at the start of the next frame.</summary>
        public static void Post(Action a) => mainThreadQueue.Enqueue(a);

        internal static MethodInfo Method(Type t, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((t, name), out var m)) return m;
                for (var x = t; x != null && m == null; x = x.BaseType)
                    m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod);
                return methods[(t, name)] = m;
            }
        }

        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (result is IEnumerator routine && !mb.destroyed) mb.StartCoroutine(routine);
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy && !wakingTree) Wake(mb);
        }
        internal static void Unregister(MonoBehaviour mb)
        {
            if (mb.awoken && mb.isActiveAndEnabled) Call(mb, "OnDisable");
            if (mb.awoken) Call(mb, "OnDestroy");
            mb.coroutines.Clear();
            behaviours.Remove(mb);
        }

        internal static bool wakingTree;
        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "OnEnable");
        }
        internal static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(false)) if (!mb.awoken) Wake(mb);
        }
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (var mb in go.transform.SelfAndDescendants(true).SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToArray())
            {
                if (mb.destroyed || mb.gameObject.activeInHierarchy != active) continue;
                if (active) Wake(mb);
                else if (mb.awoken && mb.enabled) { Call(mb, "OnDisable"); mb.coroutines.Clear(); }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => toDestroy.Add((obj, Time.time + delay));

        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static double RealSeconds => clock.Elapsed.TotalSeconds;

        /// <summary>Runs one frame of the player loop.</summary>
        public static void RunFrame()
        {
            // A frame here has no FixedUpdate step: this loop sends only Start, Update, coroutine
            // steps and LateUpdate, then runs due Destroy calls. Unity also calls FixedUpdate on
            // its fixed time step.
            Time.BeginFrame();
            while (mainThreadQueue.TryDequeue(out var a))
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                if (!mb.started) { mb.started = true; Call(mb, "Start"); }
            }
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "Update");
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (var c in mb.coroutines.ToArray()) if (!c.done && c.Ready()) c.Step();
                mb.coroutines.RemoveAll(c => c.done);
            }
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "LateUpdate");
            foreach (var d in toDestroy.ToArray())
                if (d.at <= Time.time) { toDestroy.Remove(d); d.obj.DestroyNow(); }
            SceneManagement.SceneManager.EndOfFrame();
        }

        /// <summary>Runs frames until the condition holds or the time-out (real seconds) passes; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 10, int frameMillis = 5)
        {
            var end = RealSeconds + timeoutSeconds;
            while (!condition())
            {
                if (RealSeconds > end) return false;
                RunFrame();
                if (frameMillis > 0) System.Threading.Thread.Sleep(frameMillis);
            }
            return true;
        }

        /// <summary>Runs frames for the given real seconds.</summary>
        public static void RunFor(double seconds, int frameMillis = 5) => RunUntil(() => false, seconds, frameMillis);

        /// <summary>Quits the application: OnApplicationQuit to every behaviour, then everything destroyed.</summary>
        public static void Quit()
        {
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationQuit");
            foreach (var go in GameObject.all.ToArray()) go.DestroyNow();
            toDestroy.Clear();
        }

        /// <summary>The app leaves or comes back to the foreground: OnApplicationFocus and OnApplicationPause to every behaviour.</summary>
        public static void SetPaused(bool paused)
        {
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationFocus", !paused);
            foreach (var mb in behaviours.ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationPause", paused);
        }
    }

    public class YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        internal void Complete() => isDone = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingOn;
        float resumeAt;
        int stepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready()
        {
            if (Time.frameCount == stepFrame) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case IEnumerator e: return !e.MoveNext();
                default: return true;
            }
        }

        internal void Step()
        {
            stepFrame = Time.frameCount;
            waitingOn = null;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; break; }
                if (done) break;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is CustomYieldInstruction cy) { if (!cy.keepWaiting) continue; waitingOn = cy; return; }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) { resumeAt = Time.time + w.seconds; waitingOn = w; return; }
                // WaitForEndOfFrame, like any other unknown yield value, leaves waitingOn null, so
                // the routine resumes in the next frame's coroutine pass. Unity resumes it at the
                // end of the same frame, after rendering.
                waitingOn = y is Coroutine || y is AsyncOperation ? y : null;
                return;
            }
            done = true;
            owner?.coroutines.Remove(this);
        }
    }
}
