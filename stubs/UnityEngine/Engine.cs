// Stand-in for Unity's native engine core: the loaded objects, lifecycle messages, coroutine scheduler and destroy queue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine state behind the public API; <see cref="StandIn.Player"/> drives it frame by frame.
    /// </summary>
    internal static class Engine
    {
        /// <summary>Loaded root objects in order (roots' sibling order).</summary>
        internal static readonly List<GameObject> Roots = new List<GameObject>();

        /// <summary>Running coroutines in start order.</summary>
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        private static readonly List<(Object target, double time)> PendingDestroys = new List<(Object, double)>();

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void AddRoot(GameObject go)
        {
            if (!Roots.Contains(go))
            {
                Roots.Add(go);
            }
        }

        internal static List<GameObject> LoadedRoots() => Roots.Where(go => !go.IsDestroyed).ToList();

        /// <summary>All behaviours of loaded objects, hierarchy order, that are active and enabled.</summary>
        internal static List<Behaviour> ActiveBehaviours()
        {
            var list = new List<Behaviour>();

            foreach (var root in LoadedRoots())
            {
                foreach (var go in root.Walk())
                {
                    if (go.activeInHierarchy)
                    {
                        list.AddRange(go.ComponentList.OfType<Behaviour>().Where(b => b.EnabledField));
                    }
                }
            }

            return list;
        }

        /// <summary>Finds a message on the most derived declaration up the class chain (private ones too).</summary>
        private static MethodInfo FindMessage(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out var method))
            {
                return method;
            }

            for (var t = type; method is null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                // Only parameterless methods are found here, unlike Unity, which also calls
                // messages that take an argument, such as OnApplicationPause(bool).
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }

            return Messages[(type, message)] = method;
        }

        /// <summary>Calls a message by name if the object has it; exceptions are reported, not thrown.</summary>
        internal static void Send(object target, string message)
        {
            var method = FindMessage(target.GetType(), message);

            if (method is null)
            {
                return;
            }

            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        /// <summary>Reports an exception as Unity does and records it.</summary>
        internal static void Report(Exception exception) => Debug.LogException(exception);

        /// <summary>Runs a callback, reporting any exception.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>Awake (first time the object is active) and OnEnable/OnDisable to match the current state.</summary>
        internal static void Wake(Behaviour behaviour)
        {
            if (!behaviour.Awoken && !behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }

            Refresh(behaviour);
        }

        /// <summary>Calls OnEnable or OnDisable when the behaviour's active-and-enabled state changed.</summary>
        internal static void Refresh(Behaviour behaviour)
        {
            var on = behaviour.Awoken && behaviour.isActiveAndEnabled;

            if (on == behaviour.EnableCalled)
            {
                return;
            }

            behaviour.EnableCalled = on;
            Send(behaviour, on ? "OnEnable" : "OnDisable");
        }

        /// <summary>Brings a subtree's lifecycle in line with its activation (after SetActive, SetParent, Instantiate).</summary>
        internal static void Sync(GameObject root)
        {
            foreach (var go in root.Walk())
            {
                foreach (var behaviour in go.ComponentList.OfType<Behaviour>().ToArray())
                {
                    Wake(behaviour);

                    if (behaviour is MonoBehaviour mono && !go.activeInHierarchy)
                    {
                        StopCoroutines(mono);
                    }
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => c.Owner == owner).ToArray())
            {
                coroutine.Finish();
            }
        }

        /// <summary>Runs a coroutine until it yields something to wait for, or ends.</summary>
        internal static void Step(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                if (coroutine.Stack.Count == 0)
                {
                    coroutine.Finish();
                    return;
                }

                var top = coroutine.Stack.Peek();
                bool moved;

                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    coroutine.Finish();
                    return;
                }

                if (coroutine.Done)
                {
                    return;
                }

                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }

                coroutine.ResumeFrame = Time.frameCount + 1;

                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        coroutine.ResumeTime = Time.TimeExact + wait.Seconds;
                        return;
                    case Coroutine inner:
                        if (inner.Done)
                        {
                            continue;
                        }

                        coroutine.WaitFor = inner;
                        return;
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (the frame's coroutine phase).</summary>
        internal static void RunCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.Done)
                {
                    continue;
                }

                if (coroutine.Owner.IsDestroyed || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    coroutine.Finish();
                    continue;
                }

                if (Time.frameCount < coroutine.ResumeFrame || Time.TimeExact + 1e-5 < coroutine.ResumeTime
                    || (coroutine.WaitFor is not null && !coroutine.WaitFor.Done))
                {
                    continue;
                }

                coroutine.WaitFor = null;
                coroutine.ResumeTime = double.NegativeInfinity;
                Step(coroutine);
            }
        }

        internal static void QueueDestroy(Object target, float delay) => PendingDestroys.Add((target, Time.TimeExact + delay));

        /// <summary>Destroys what is due (the end of the frame).</summary>
        internal static void RunDestroys()
        {
            foreach (var pending in PendingDestroys.ToArray())
            {
                if (pending.time <= Time.TimeExact + 1e-5)
                {
                    PendingDestroys.Remove(pending);
                    DestroyNow(pending.target);
                }
            }
        }

        /// <summary>OnDisable then OnDestroy (children too), then the object is gone (== null).</summary>
        internal static void DestroyNow(Object target)
        {
            if (target.IsDestroyed)
            {
                return;
            }

            switch (target)
            {
                case Transform transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.", transform);
                    return;
                case Component component:
                    Retire(component);
                    component.gameObject.ComponentList.Remove(component);
                    component.IsDestroyed = true;
                    return;
                case GameObject go:
                {
                    var all = go.Walk();
                    var behaviours = all.SelectMany(g => g.ComponentList.OfType<Behaviour>()).ToList();

                    foreach (var behaviour in behaviours.Where(b => b.EnableCalled))
                    {
                        behaviour.EnableCalled = false;
                        Send(behaviour, "OnDisable");
                    }

                    foreach (var behaviour in behaviours)
                    {
                        Retire(behaviour);
                    }

                    if (!go.IsDestroyed)
                    {
                        go.transform.Detach();
                    }

                    foreach (var g in all)
                    {
                        g.IsDestroyed = true;
                        g.ComponentList.ForEach(c => c.IsDestroyed = true);
                    }

                    return;
                }
                default:
                    target.IsDestroyed = true;
                    return;
            }
        }

        private static void Retire(Component component)
        {
            if (component is not Behaviour behaviour)
            {
                return;
            }

            if (behaviour.EnableCalled)
            {
                behaviour.EnableCalled = false;
                Send(behaviour, "OnDisable");
            }

            if (behaviour is MonoBehaviour mono)
            {
                StopCoroutines(mono);
            }

            if (behaviour.Awoken && !behaviour.IsDestroyed)
            {
                behaviour.Awoken = false;
                Send(behaviour, "OnDestroy");
            }
        }

        /// <summary>Destroys every loaded object at once and forgets pending work.</summary>
        internal static void Clear()
        {
            foreach (var root in LoadedRoots())
            {
                DestroyNow(root);
            }

            Roots.Clear();
            Coroutines.Clear();
            PendingDestroys.Clear();
        }
    }
}
