// Stand-in for Unity's UnityEngine.TextAsset.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[SerializeField] byte[] _bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) => _bytes = Encoding.UTF8.GetBytes(text);
		internal TextAsset(byte[] bytes) => _bytes = bytes;

		public string text => Encoding.UTF8.GetString(_bytes);
		public byte[] bytes => _bytes;
		public override string ToString() => text;
	}
}
