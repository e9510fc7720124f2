// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (AddListener) and the
// persistent listeners that a scene wires in the Inspector (a target object and a method name,
// optionally with a fixed argument), which the host sets with AddPersistentListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<(Object target, string method, object[] args)> m_Persistent = new List<(Object, string, object[])>();
        protected readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>What the Inspector does: calls target.method, with the event's arguments or the given fixed ones.</summary>
        public void AddPersistentListener(Object target, string method, params object[] args) => m_Persistent.Add((target, method, args));

        public void RemoveAllListeners() => m_Listeners.Clear();

        protected void InvokeAll(params object[] args)
        {
            foreach (var (target, name, fixedArgs) in m_Persistent.ToList())
            {
                if (target == null) continue;
                var callArgs = fixedArgs.Length > 0 ? fixedArgs : args;
                var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == callArgs.Length)
                    ?? target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (method == null) throw new MissingMethodException(target.GetType().Name, name);
                method.Invoke(target, method.GetParameters().Length == 0 ? null : callArgs);
            }
            foreach (var listener in m_Listeners.ToList()) listener.DynamicInvoke(args);
        }

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.m_Persistent = m_Persistent.Select(p => (p.target != null && map.TryGetValue(p.target, out var t) ? t : p.target, p.method, p.args)).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }
}
