// Stand-in for Unity's Material, Shader, Texture, Texture2D, Sprite, Font and their enums (held data only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		[SerializeField] Shader _shader;
		[SerializeField] Texture _mainTexture;
		[SerializeField] Vector2 _mainTextureScale = Vector2.one;
		[SerializeField] List<string> _keywords = new List<string>();
		[NonSerialized] Dictionary<string, object> _properties = new Dictionary<string, object>();

		internal Material() { }

		public Shader shader { get => _shader; set => _shader = value; }
		public Texture mainTexture { get => _mainTexture; set => _mainTexture = value; }
		public Vector2 mainTextureScale { get => _mainTextureScale; set => _mainTextureScale = value; }
		public void EnableKeyword(string keyword)
		{
			if (!_keywords.Contains(keyword))
				_keywords.Add(keyword);
		}
		public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
		public void SetColor(string name, Color value) => _properties[name] = value;
		public void SetVector(string name, Vector4 value) => _properties[name] = value;
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name gives a shader here, made on first request and then reused for later requests
		/// of that name, while Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!s_shaders.TryGetValue(name, out var shader))
				s_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Texture : Object
	{
		[SerializeField] internal int _width;
		[SerializeField] internal int _height;

		public virtual int width => _width;
		public virtual int height => _height;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		[SerializeField] Color[] _pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The format and mip chain arguments are ignored; the pixels are held as one Color array
		/// of width times height.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			_width = width;
			_height = height;
			_pixels = new Color[width * height];
		}

		public Color[] GetPixels() => (Color[])_pixels.Clone();

		public Color32[] GetPixels32()
		{
			var result = new Color32[_pixels.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = _pixels[i];
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != _pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available");
			_pixels = (Color[])colors.Clone();
		}

		/// <summary>
		/// Apply does nothing here, while Unity uploads the pixels to the graphics card.
		/// </summary>
		public void Apply() { }
	}

	public sealed class Sprite : Object
	{
		[SerializeField] Texture2D _texture;
		[SerializeField] Rect _rect;
		[SerializeField] Vector2 _pivot;
		[SerializeField] float _pixelsPerUnit = 100f;

		internal Sprite() { }

		public Texture2D texture => _texture;
		public Rect rect => _rect;
		public float pixelsPerUnit => _pixelsPerUnit;

		// In local units: the rect over pixelsPerUnit, placed by the pivot (pivot given in 0..1 of the rect).
		public Bounds bounds
		{
			get
			{
				var size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
				var center = new Vector3((0.5f - _pivot.x) * size.x, (0.5f - _pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}

		/// <summary>
		/// The extrude and mesh type arguments are ignored; only the texture, rect, pivot and
		/// pixels per unit are kept.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return new Sprite { _texture = texture, _rect = rect, _pivot = pivot, _pixelsPerUnit = pixelsPerUnit };
		}
	}

	public class Font : Object
	{
		[SerializeField] Material _material;

		public Material material { get => _material ?? (_material = new Material { name = name }); set => _material = value; }
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
	}

	public enum TextureWrapMode
	{
		Clamp = 1,
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
	}

	public enum SpriteMeshType
	{
		FullRect,
		Tight,
	}

	public enum TextAnchor
	{
		UpperLeft,
		MiddleCenter = 4,
	}
}
