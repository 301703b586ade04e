// Stand-in for Unity's UnityEngine.SceneManagement.Scene (a handle on a scene of SceneManager).
namespace UnityEngine.SceneManagement
{
	internal sealed class SceneData
	{
		internal string name;
		internal bool loaded = true;
	}

	/// <summary>
	/// Unlike Unity's Scene, this stub lacks buildIndex, path, IsValid and GetRootGameObjects.
	/// </summary>
	public struct Scene
	{
		internal readonly SceneData _data;

		internal Scene(SceneData data) => _data = data;

		public string name => _data?.name;
		public bool isLoaded => _data != null && _data.loaded;

		public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a._data, b._data);
		public static bool operator !=(Scene a, Scene b) => !ReferenceEquals(a._data, b._data);
		public override bool Equals(object other) => other is Scene s && s == this;
		public override int GetHashCode() => _data == null ? 0 : _data.GetHashCode();
	}
}
