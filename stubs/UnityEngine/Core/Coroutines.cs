// Stand-in for Unity's coroutine scheduler (runs the IEnumerators of StartCoroutine; stepped by Runtime.Frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_all = new List<Coroutine>();
		static readonly List<Coroutine> s_frame = new List<Coroutine>();       // null, WaitForSeconds, AsyncOperation, Coroutine
		static readonly List<Coroutine> s_fixed = new List<Coroutine>();       // WaitForFixedUpdate
		static readonly List<Coroutine> s_endOfFrame = new List<Coroutine>();  // WaitForEndOfFrame

		// Runs the routine at once up to its first yield, as Unity does.
		internal static Coroutine Start(IEnumerator routine, MonoBehaviour owner)
		{
			var c = new Coroutine(owner, routine);
			s_all.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(Coroutine c)
		{
			c._done = true;
			s_all.Remove(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var c in s_all.ToArray())
				if (ReferenceEquals(c._owner, owner))
					Stop(c);
		}

		internal static void Clear()
		{
			foreach (var c in s_all)
				c._done = true;
			s_all.Clear();
			s_frame.Clear();
			s_fixed.Clear();
			s_endOfFrame.Clear();
		}

		static void Step(Coroutine c)
		{
			while (!c._done)
			{
				var top = c._stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Stop(c);
					// Unlike Unity, where every coroutine has an owner and its exception is only
					// logged, an ownerless routine keeps the exception so its caller can rethrow
					// it.
					if (c._owner == null)
						c._exception = e;
					else
						Debug.LogException(e, c._owner);
					return;
				}
				if (c._done)
					return;
				if (!more)
				{
					c._stack.Pop();
					if (c._stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				var yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					c._stack.Push(nested);
					continue;
				}
				if (yielded is Coroutine other && other._done)
					continue;
				c._wait = yielded;
				c._frame = Time.frameCount;
				if (yielded is WaitForFixedUpdate)
					s_fixed.Add(c);
				else if (yielded is WaitForEndOfFrame)
					s_endOfFrame.Add(c);
				else
				{
					if (yielded is WaitForSeconds ws)
						c._until = Time.s_time + ws._seconds;
					s_frame.Add(c);
				}
				return;
			}
		}

		// A routine that waits on a finished one goes on at once.
		static void Finish(Coroutine c)
		{
			Stop(c);
			foreach (var waiter in s_frame.ToArray())
				if (ReferenceEquals(waiter._wait, c) && s_frame.Remove(waiter))
					Step(waiter);
		}

		static bool Ready(Coroutine c)
		{
			switch (c._wait)
			{
				case Coroutine other: return other._done;
				case AsyncOperation op: return op.isDone && Time.frameCount > c._frame;
				case WaitForSeconds _: return Time.frameCount > c._frame && Time.s_time + 1e-9 >= c._until;
				default: return Time.frameCount > c._frame;
			}
		}

		// After Update: yield null, WaitForSeconds, AsyncOperation and stopped Coroutines.
		internal static void ResumeFrame()
		{
			foreach (var c in s_frame.ToArray())
			{
				if (c._done)
					s_frame.Remove(c);
				else if (Ready(c) && s_frame.Remove(c))
					Step(c);
			}
		}

		internal static void ResumeFixed() => ResumeAll(s_fixed);
		internal static void ResumeEndOfFrame() => ResumeAll(s_endOfFrame);

		static void ResumeAll(List<Coroutine> list)
		{
			var due = list.ToArray();
			list.Clear();
			foreach (var c in due)
				Step(c);
		}
	}
}
