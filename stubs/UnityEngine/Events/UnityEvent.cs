// Stand-in for Unity's UnityEngine.Events: UnityAction delegates, UnityEventBase and UnityEvent (0-2 arguments).
// Persistent listeners (those a prefab sets up: target object + method name, and the static argument that Unity's
// inspector can give a call of a one-parameter method) are kept beside the runtime ones.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		internal readonly List<(Object target, string method, object argument)> _persistent = new List<(Object, string, object)>();
		internal readonly List<Delegate> _listeners = new List<Delegate>();

		public string GetPersistentMethodName(int index) => _persistent[index].method;
		public Object GetPersistentTarget(int index) => _persistent[index].target;

		// Removes the runtime listeners; persistent ones stay, as in Unity.
		public void RemoveAllListeners() => _listeners.Clear();

		// For the prefab loader: a listener set up in the asset.
		internal void AddPersistentListener(Object target, string methodName, object argument = null) => _persistent.Add((target, methodName, argument));

		internal void CopyPersistent(UnityEventBase from, Func<Object, Object> remap)
		{
			foreach (var p in from._persistent)
				_persistent.Add((remap(p.target), p.method, p.argument));
		}

		internal void AddDelegate(Delegate listener) => _listeners.Add(listener);
		internal void RemoveDelegate(Delegate listener) => _listeners.RemoveAll(l => l.Equals(listener));

		// Persistent listeners first; returns a snapshot of the runtime ones (they may change during the call).
		// An exception in a listener goes to the caller, as in Unity.
		internal Delegate[] InvokePersistent(params object[] args)
		{
			foreach (var p in _persistent.ToArray())
				CallPersistent(p.target, p.method, p.argument == null ? args : new[] { p.argument });
			return _listeners.ToArray();
		}

		static void CallPersistent(Object target, string methodName, object[] args)
		{
			if (target == null)
				return;
			MethodInfo method = null;
			foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (m.Name == methodName && (m.GetParameters().Length == args.Length || method == null && m.GetParameters().Length == 0))
					method = m;
			if (method == null)
				return;
			try
			{
				method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddDelegate(call);
		public void RemoveListener(UnityAction call) => RemoveDelegate(call);
		public void Invoke()
		{
			foreach (UnityAction call in InvokePersistent())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddDelegate(call);
		public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in InvokePersistent(arg0))
				call(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
		public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (UnityAction<T0, T1> call in InvokePersistent(arg0, arg1))
				call(arg0, arg1);
		}
	}
}
