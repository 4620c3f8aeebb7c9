using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace BraroNia.Services.Accounts.MEC
{
    /// <summary>
    /// Runs coroutines that yield floats on the engine's own coroutines. WaitForOneFrame waits one
    /// frame; any other yielded value is the Time.time at which the coroutine goes on.
    /// </summary>
    public class Timing : MonoBehaviour
    {
        public const float WaitForOneFrame = float.NegativeInfinity;

        /// <summary>
        /// The thread that runs the frames; it is known once the first frame has run.
        /// </summary>
        public static Thread MainThread;

        private static Timing instance;

        private static Timing Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("Timing Controller").AddComponent<Timing>();
                }

                return instance;
            }
        }

        void Update()
        {
            MainThread = Thread.CurrentThread;
        }

        public static void RunCoroutine(IEnumerator<float> coroutine)
        {
            Instance.StartCoroutine(Run(coroutine));
        }

        public static void CallDelayed(float delay, Action action)
        {
            Instance.StartCoroutine(Delayed(delay, action));
        }

        private static IEnumerator Run(IEnumerator<float> coroutine)
        {
            while (coroutine.MoveNext())
            {
                var until = coroutine.Current;
                do
                {
                    yield return null;
                } while (Time.time < until);
            }
        }

        private static IEnumerator Delayed(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}
