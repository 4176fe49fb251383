// Stand-in for the game engine's MonoBehaviour: the script lifecycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy, called by name as the engine does) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        [NonSerialized]
        private bool awoken;
        [NonSerialized]
        private bool started;
        [NonSerialized]
        private bool enabledCalled;
        private readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal void Call(string method)
        {
            Type type = GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = info;
            }
            // A Start or other method returning IEnumerator is only called here, so its body never
            // runs; Unity runs such a Start as a coroutine.
            info?.Invoke(this, null);
        }

        internal void RunAwake()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (enabled && !destroyed)
            {
                RunEnable();
            }
        }

        internal void RunEnable()
        {
            if (!enabledCalled)
            {
                enabledCalled = true;
                Call("OnEnable");
            }
        }

        internal void RunDisable()
        {
            if (enabledCalled)
            {
                enabledCalled = false;
                // Clears coroutines on every disable; Unity leaves them running when only enabled
                // is set to false.
                coroutines.Clear();
                Call("OnDisable");
            }
        }

        internal void RunDestroy()
        {
            if (destroyed)
            {
                return;
            }
            RunDisable();
            if (awoken)
            {
                Call("OnDestroy");
            }
            destroyed = true;
        }

        internal void RunUpdate()
        {
            if (!started)
            {
                started = true;
                // Start is called here without checking enabled, unlike Unity, which calls Start
                // only for an enabled script.
                Call("Start");
            }
            if (!destroyed && isActiveAndEnabled)
            {
                Call("Update");
            }
        }

        internal void RunLateUpdate()
        {
            if (started)
            {
                Call("LateUpdate");
            }
        }

        internal void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step())
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
                coroutines.Remove(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines)
            {
                coroutine.Stop();
            }
            coroutines.Clear();
        }
    }
}
