// Stand-in for Unity's Component, Behaviour, MonoBehaviour and the coroutine yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject GameObjectField;

        public GameObject gameObject => GameObjectField;

        public Transform transform => GameObjectField?.transform;

        public override string name
        {
            get => GameObjectField?.name;
            set => GameObjectField.name = value;
        }

        public T GetComponent<T>() => GameObjectField.GetComponent<T>();

        public T[] GetComponents<T>() => GameObjectField.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GameObjectField.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => GameObjectField.GetComponentInParent<T>(includeInactive);
    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        internal bool EnabledField = true;
        internal bool Awoken;
        internal bool EnableCalled;
        internal bool Started;

        /// <summary>Enabling or disabling calls OnEnable/OnDisable when the object is active.</summary>
        public bool enabled
        {
            get => EnabledField;
            set
            {
                if (EnabledField != value)
                {
                    EnabledField = value;
                    Engine.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => EnabledField && !IsDestroyed && GameObjectField.activeInHierarchy;
    }

    /// <summary>A script component: receives messages by name and runs coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Starts a coroutine; its first step runs at once. Refused on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (!gameObject.activeInHierarchy || IsDestroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.Owner == this)
            {
                routine.Finish();
            }
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    /// <summary>Base of what a coroutine may yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators, the top one running.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal int ResumeFrame;
        internal double ResumeTime = double.NegativeInfinity;
        internal Coroutine WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        internal void Finish()
        {
            Done = true;
            Engine.Coroutines.Remove(this);
        }
    }

    /// <summary>Suspends a coroutine for the given scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>A yield instruction that waits while <see cref="keepWaiting"/> is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Suspends a coroutine until the predicate is true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }
}
