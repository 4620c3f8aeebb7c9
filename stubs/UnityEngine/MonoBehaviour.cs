// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Script components. The messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy,
    /// OnApplicationFocus) are found by name and sent by reflection, as the engine sends them.
    /// Coroutines and Invoke calls run on the frame loop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enableSent;
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield, then steps it on the frame loop. As in
        /// the engine, it does not start on an inactive object (it logs an error and answers null).
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            lock (SceneLock)
            {
                if (destroyed || owner == null || !owner.ActiveInHierarchy)
                {
                    Debug.LogError($"Coroutine couldn't be started because the the game object '{GetName()}' is inactive!");
                    return null;
                }
                return PlayerLoop.StartCoroutine(this, routine);
            }
        }

        public Coroutine StartCoroutine(string methodName)
        {
            lock (SceneLock)
            {
                var method = PlayerLoop.FindMethod(GetType(), methodName, null);
                if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
                {
                    Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                    return null;
                }
                var routine = (IEnumerator)method.Invoke(this, null);
                return StartCoroutine(routine);
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            lock (SceneLock)
            {
                if (routine.owner == this) PlayerLoop.StopCoroutine(routine);
            }
        }

        /// <summary>Calls the method of that name after time seconds (game time), on the frame loop.</summary>
        public void Invoke(string methodName, float time)
        {
            lock (SceneLock)
            {
                PlayerLoop.Invoke(this, methodName, time);
            }
        }

        public bool IsInvoking(string methodName)
        {
            lock (SceneLock)
            {
                return PlayerLoop.IsInvoking(this, methodName);
            }
        }

        public void CancelInvoke()
        {
            lock (SceneLock)
            {
                PlayerLoop.CancelInvoke(this, null);
            }
        }

        public void CancelInvoke(string methodName)
        {
            lock (SceneLock)
            {
                PlayerLoop.CancelInvoke(this, methodName);
            }
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yield it from another coroutine to wait until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool finished;

        // What the coroutine waits for since it last yielded.
        internal long yieldStamp;
        internal bool atEndOfFrame;
        internal double untilTime = -1;
        internal double untilRealtime = -1;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    /// <summary>Waits for the given seconds of game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits for the given seconds of real time, counted from the yield.</summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    /// <summary>Resumes at the end of the frame, after the frame's Update and coroutines.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Clocks of the frame loop, set at the start of each frame.</summary>
    public class Time
    {
        /// <summary>Game time in seconds at the start of this frame.</summary>
        public static float time => (float)PlayerLoop.gameTime;

        /// <summary>Seconds of game time from the last frame to this one (at most 1/3 s).</summary>
        public static float deltaTime => PlayerLoop.deltaTime;

        /// <summary>Real seconds from the last frame to this one.</summary>
        public static float unscaledDeltaTime => PlayerLoop.unscaledDeltaTime;

        public static int frameCount => PlayerLoop.frameCount;
    }
}
