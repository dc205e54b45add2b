// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners of an event. They are not serialized, so a copy made by Instantiate starts
    /// without them, as in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners = new List<Delegate>();

        private List<Delegate> List => listeners ??= new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null)
            {
                List.Add(call);
            }
        }

        /// <summary>Removes the first listener equal to the given delegate.</summary>
        protected void Remove(Delegate call)
        {
            int index = List.FindIndex(d => d.Equals(call));

            if (index >= 0)
            {
                List.RemoveAt(index);
            }
        }

        public void RemoveAllListeners()
        {
            List.Clear();
        }

        /// <summary>Calls every listener on a copy of the list; an exception is logged and the rest still run.</summary>
        protected void Call(Action<Delegate> call)
        {
            foreach (var listener in List.ToArray())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke() => Call(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
    }
}
