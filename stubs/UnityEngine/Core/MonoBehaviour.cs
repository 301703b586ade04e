// Stand-in for Unity's UnityEngine.MonoBehaviour (the messages are sent by Runtime).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;
		internal bool _onEnabled;   // OnEnable sent, OnDisable not yet

		/// <summary>
		/// Only the IEnumerator overload exists here; Unity can also start a coroutine by method
		/// name.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!isLive || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine: the game object '" + name + "' is inactive; the coroutine was not started.");
				return null;
			}
			return Coroutines.Start(routine, this);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine._owner == this)
				Coroutines.Stop(routine);
		}

		public void StopAllCoroutines() => Coroutines.StopAll(this);

		internal bool isLive => !_destroyed && _gameObject != null && _gameObject.isLive;
	}
}
