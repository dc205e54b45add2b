// Stand-in for Unity's player loop: runs frames over the loaded objects (lifecycle, coroutines, hooks for input, tweens and layout).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// The player loop. One frame: time advance, input phase, Start for components not yet started,
    /// FixedUpdate in fixed 0.02 s steps, Update, coroutines, tween phase, LateUpdate, layout phase,
    /// then the end-of-frame destroys.
    /// </summary>
    public static class Player
    {
        /// <summary>Pointer and keyboard events are dispatched here (before Update).</summary>
        public static event Action InputPhase;

        /// <summary>Tweens advance here (after coroutines).</summary>
        public static event Action TweenPhase;

        /// <summary>UI layout is applied here (after LateUpdate).</summary>
        public static event Action LayoutPhase;

        /// <summary>Called by <see cref="Reset"/> so devices and systems forget their state.</summary>
        public static event Action OnReset;

        private static double fixedTime;

        /// <summary>Loaded root objects in creation order (roots' sibling order), destroyed ones left out.</summary>
        public static IReadOnlyList<GameObject> Roots => Engine.LoadedRoots();

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.FrameUnscaledDelta = deltaTime;
            Time.FrameDelta = deltaTime * Time.timeScale;
            Time.UnscaledTimeExact += deltaTime;
            Time.TimeExact += Time.FrameDelta;

            Engine.Guard(InputPhase);
            Send("Start");

            Time.InFixedStep = true;

            while (fixedTime + Time.fixedDeltaTime <= Time.TimeExact + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Send("FixedUpdate");
            }

            Time.InFixedStep = false;

            Send("Update");
            Engine.RunCoroutines();
            Engine.Guard(TweenPhase);
            Send("LateUpdate");
            Engine.Guard(LayoutPhase);
            Engine.RunDestroys();
        }

        /// <summary>Runs 0.02 s frames for the given number of seconds.</summary>
        public static void Run(float seconds)
        {
            var frames = Math.Max(1, (int)Math.Round(seconds / 0.02f));

            for (var i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Destroys every loaded object at once (OnDisable, OnDestroy) and clears pending input (through
        /// <see cref="OnReset"/>), time, cursor, log and sound lists. PlayerPrefs survive.
        /// </summary>
        public static void Reset()
        {
            Engine.Clear();
            Engine.Guard(OnReset);
            UnityEngine.Time.Reset();
            Cursor.Reset();
            fixedTime = 0;
            Log.Clear();
            Speaker.Played.Clear();
        }

        /// <summary>Sends a per-frame message to every active and enabled behaviour, Start first where due.</summary>
        private static void Send(string message)
        {
            foreach (var behaviour in Engine.ActiveBehaviours())
            {
                if (!behaviour.isActiveAndEnabled)
                {
                    continue;
                }

                if (!behaviour.Started)
                {
                    behaviour.Started = true;
                    Engine.Send(behaviour, "Start");

                    if (!behaviour.isActiveAndEnabled)
                    {
                        continue;
                    }
                }

                if (message != "Start")
                {
                    Engine.Send(behaviour, message);
                }
            }
        }
    }
}
