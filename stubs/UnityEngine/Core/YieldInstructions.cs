// Stand-in for Unity's yield instructions: YieldInstruction, Coroutine, WaitFor*, WaitUntil/While, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// These instructions carry data only: Coroutine holds its owner, a stack of nested routines
	/// and the pending wait, and CustomYieldInstruction subclasses are polled through MoveNext.
	/// </summary>
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;   // null: a detached routine (the [UnityTest] runner's)
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _wait;
		internal int _frame;
		internal double _until;
		internal bool _done;
		internal Exception _exception;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) => _seconds = seconds;
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitUntil(Func<bool> predicate) => _predicate = predicate;
		public override bool keepWaiting => !_predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitWhile(Func<bool> predicate) => _predicate = predicate;
		public override bool keepWaiting => _predicate();
	}

	// Unscaled time; the end is fixed when first polled, and the instruction can be yielded again.
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float _end = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) => waitTime = time;

		public override bool keepWaiting
		{
			get
			{
				if (_end < 0f)
					_end = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < _end)
					return true;
				_end = -1f;
				return false;
			}
		}
	}

	/// <summary>
	/// Unlike Unity's AsyncOperation, this has no progress, priority or completed event, only
	/// isDone.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;
		public bool isDone => _isDone;
		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			_isDone = true;
		}
	}
}
