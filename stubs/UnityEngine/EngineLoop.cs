// The stand-in's own frame loop (the part of the engine that the host program plays): each Step
// advances the clock and runs Start, Update, coroutines and LateUpdate on every active
// MonoBehaviour, then the callbacks registered for the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<Coroutine> freeCoroutines = new List<Coroutine>();

        /// <summary>
        /// Runs at the end of each frame, after LateUpdate (the UI's mesh rebuild).
        /// </summary>
        public static event Action EndOfFrame;

        internal static void Track(Coroutine coroutine)
        {
            freeCoroutines.Add(coroutine);
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            List<MonoBehaviour> behaviours = Active();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.destroyed && behaviour.isActiveAndEnabled)
                {
                    behaviour.RunUpdate();
                }
            }
            foreach (Coroutine coroutine in freeCoroutines.ToArray())
            {
                if (!coroutine.Step())
                {
                    freeCoroutines.Remove(coroutine);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.destroyed && behaviour.isActiveAndEnabled)
                {
                    behaviour.RunCoroutines();
                }
            }
            foreach (MonoBehaviour behaviour in Active())
            {
                if (!behaviour.destroyed && behaviour.isActiveAndEnabled)
                {
                    behaviour.RunLateUpdate();
                }
            }
            EndOfFrame?.Invoke();
        }

        private static List<MonoBehaviour> Active()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.Behaviours).ToList();
        }

        /// <summary>
        /// Destroys every object, as closing the program does, and sets the clock back to zero.
        /// </summary>
        public static void Reset()
        {
            GameObject.DestroyAll();
            freeCoroutines.Clear();
            EndOfFrame = null;
            Time.Advance(-Time.time);
            Time.frameCount = 0;
        }
    }
}
