// Stand-in for the Unity engine: UnityEvent and UnityEvent<T0> with their runtime listeners. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        private protected void Add(Delegate call) { if (call != null) calls.Add(call); }
        private protected void Remove(Delegate call) => calls.RemoveAll(c => c.Equals(call));
        // A snapshot, so listeners added or removed during Invoke count from the next one; a listener
        // whose target is a destroyed object is skipped, as Unity does.
        private protected IEnumerable<T> Calls<T>() where T : Delegate
        {
            foreach (Delegate call in calls.ToArray())
                if (!(call.Target is UnityEngine.Object target) || target) yield return (T)call;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in Calls<UnityAction>()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls<UnityAction<T0>>()) call(arg0); }
    }
}
