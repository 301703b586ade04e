// Stand-in for Unity's UnityEngine.ScriptableObject.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Creation also fills serialized fields with Unity's defaults.
	/// </summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.InitFields(so);
			return so;
		}
	}
}
