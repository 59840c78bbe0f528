// Stand-in for the Unity engine's player loop, Time and coroutines (UnityEngine.Time, Coroutine,
// YieldInstruction, WaitForSeconds, CustomYieldInstruction, AsyncOperation). There is no engine to
// drive the frames here, so a host program or a test drives them through UnityEngine.FrameLoop: Step
// runs one frame the way Unity does (Time advances, pending Starts, Update, coroutines, LateUpdate,
// destroys at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    #region Time

    // Simulated time: every clock advances by the deltaTime given to FrameLoop.Step.
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// frameCount is internal in this stub, while Unity's Time.frameCount is public; here it
        /// counts the frames run by Step and restarts from 0 on Reset.
        /// </summary>
        internal static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        /// <summary>
        /// dt is applied as given, with no upper limit, unlike Unity, which clamps deltaTime to
        /// Time.maximumDeltaTime; for example, Step(1f) at timeScale 0.5 adds 0.5 to time and 1 to
        /// unscaledTime.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    #endregion

    #region Yield instructions

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal int m_ResumeFrame;
        internal float m_WaitUntil;
        internal AsyncOperation m_WaitOperation;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal enum WaitKind { None, NextFrame, Seconds, Operation, Coroutine }
    }

    // Waits for the given number of seconds of scaled time.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // A yield instruction whose wait lasts while keepWaiting is true, checked once a frame after Update.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// This stub has only isDone, unlike Unity's AsyncOperation, which also has progress,
    /// allowSceneActivation, priority and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    #endregion

    #region Frame loop

    public static class FrameLoop
    {
        // Raised every frame after Time has advanced, before Start and Update; the argument is Time.deltaTime.
        public static event Action<float> BeforeUpdate;
        // Raised at the end of Reset, once every object is destroyed and Time and Input are reset.
        public static event Action AfterReset;

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly Dictionary<Type, MethodInfo[]> s_FrameMethods = new Dictionary<Type, MethodInfo[]>();

        #region Public API

        // Runs one frame.
        public static void Step(float deltaTime = 1f / 60)
        {
            // Step has no FixedUpdate phase, unlike Unity's player loop, which runs fixed steps of
            // fixedDeltaTime before Update in each frame.
            Time.Advance(deltaTime);
            Raise(BeforeUpdate);

            RunPendingStarts();
            RunFrameMethod(0); // Update
            RunCoroutines();
            RunFrameMethod(1); // LateUpdate

            ProcessDestroys();
        }

        public static void Run(int frames, float deltaTime = 1f / 60)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        // Destroys every object at once (OnDisable, OnDestroy) and resets Time, Input and the platform.
        public static void Reset()
        {
            DestroyAll();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Behaviours.Clear();
            Time.Reset();
            Input.Reset();
            Application.SetPlatform(RuntimePlatform.LinuxPlayer);
            AndroidJavaClass.Reset();
            UnityEngine.SceneManagement.SceneManager.Reset();
            Raise(AfterReset);
        }

        // The application goes to the background (true) or comes back (false): OnApplicationPause.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                MethodInfo m = MessageCache.Find(mb.GetType(), "OnApplicationPause", 1);
                if (m != null) Call(mb, m, new object[] { paused });
            }
        }

        // The application quits: OnApplicationQuit, PlayerPrefs saved, then every object is destroyed.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                MethodInfo m = MessageCache.Find(mb.GetType(), "OnApplicationQuit", 0);
                if (m != null) Call(mb, m, null);
            }
            PlayerPrefs.Save();
            DestroyAll();
        }

        #endregion

        #region Behaviours

        internal static void Register(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            s_Behaviours.Remove(mb);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in s_Behaviours)
                if (!mb.m_Destroyed && mb.m_Awoken && mb.gameObject.activeInHierarchy) list.Add(mb);
            return list;
        }

        // Start runs once, before the first Update of an enabled, active behaviour not destroyed before it.
        static void RunPendingStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled || mb.m_DestroyPending || mb.gameObject.m_DestroyPending) continue;
                    mb.m_Started = true;
                    any = true;
                    SendLifecycle(mb, "Start");
                }
                if (!any) break;
            }
        }

        static void RunFrameMethod(int index)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                MethodInfo m = FrameMethods(mb.GetType())[index];
                if (m != null) Call(mb, m, null);
            }
        }

        static MethodInfo[] FrameMethods(Type t)
        {
            MethodInfo[] methods;
            if (!s_FrameMethods.TryGetValue(t, out methods))
            {
                methods = new MethodInfo[] { MessageCache.Find(t, "Update", 0), MessageCache.Find(t, "LateUpdate", 0) };
                s_FrameMethods[t] = methods;
            }
            return methods;
        }

        // Awake, OnEnable, Start, OnDisable, OnDestroy. Start may be a coroutine.
        internal static void SendLifecycle(MonoBehaviour mb, string message)
        {
            MethodInfo m = MessageCache.Find(mb.GetType(), message, 0);
            if (m == null) return;
            object result = Call(mb, m, null);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && message == "Start") StartCoroutine(mb, routine, null);
        }

        // Calls a message method; an exception is logged and the loop goes on, as in Unity.
        internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        static void Raise(Action<float> hook)
        {
            if (hook == null) return;
            foreach (Action<float> h in hook.GetInvocationList())
            {
                try { h(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action h in hook.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj)
        {
            s_PendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) o.DestroyNow();
            }
        }

        static void DestroyAll()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null) go.DestroyNow();
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed) go.DestroyNow();
            foreach (Object o in s_PendingDestroy.ToArray()) o.m_Destroyed = true;
            s_PendingDestroy.Clear();
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            co.m_MethodName = methodName;
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Stops the owner's coroutines (those started with methodName, or all when it is null).
        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)owner && (methodName == null || co.m_MethodName == methodName))
                    co.m_Done = true;
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        // Runs the coroutine to its next yield and decides when it resumes.
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                bool moved;
                try
                {
                    moved = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return; // stopped from inside
                if (!moved)
                {
                    Finish(co);
                    return;
                }

                object current = co.m_Routine.Current;
                co.m_Wait = Coroutine.WaitKind.NextFrame;
                co.m_ResumeFrame = Time.frameCount + 1;

                WaitForSeconds seconds = current as WaitForSeconds;
                Coroutine other = current as Coroutine;
                IEnumerator nested = current as IEnumerator;
                AsyncOperation operation = current as AsyncOperation;
                if (seconds != null)
                {
                    co.m_Wait = Coroutine.WaitKind.Seconds;
                    co.m_WaitUntil = Time.time + seconds.m_Seconds;
                }
                else if (other != null)
                {
                    if (other.m_Done) continue;
                    co.m_Wait = Coroutine.WaitKind.Coroutine;
                    other.m_Waiters.Add(co);
                }
                else if (nested != null)
                {
                    // A yielded IEnumerator runs as a nested coroutine, and this one waits for it.
                    Coroutine child = new Coroutine();
                    child.m_Owner = co.m_Owner;
                    child.m_Routine = nested;
                    s_Coroutines.Add(child);
                    Advance(child);
                    if (child.m_Done) continue;
                    co.m_Wait = Coroutine.WaitKind.Coroutine;
                    child.m_Waiters.Add(co);
                }
                else if (operation != null)
                {
                    if (operation.isDone) continue;
                    co.m_Wait = Coroutine.WaitKind.Operation;
                    co.m_WaitOperation = operation;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            Coroutine[] waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done) continue;
                w.m_Wait = Coroutine.WaitKind.None;
                Advance(w);
            }
        }

        // After Update: resumes the coroutines whose wait is over.
        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (co.m_ResumeFrame > Time.frameCount) continue;
                bool ready;
                switch (co.m_Wait)
                {
                    case Coroutine.WaitKind.NextFrame: ready = true; break;
                    case Coroutine.WaitKind.Seconds: ready = Time.time >= co.m_WaitUntil; break;
                    case Coroutine.WaitKind.Operation: ready = co.m_WaitOperation.isDone; break;
                    default: ready = false; break;
                }
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        #endregion
    }

    #endregion
}
