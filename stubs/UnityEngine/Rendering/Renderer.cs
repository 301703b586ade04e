// Stand-in for Unity's renderers: Renderer, SpriteRenderer, MeshRenderer, MeshFilter, Mesh, LineRenderer
// (held state; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		static readonly List<string> s_sortingLayers = new List<string> { "Default" };
		[SerializeField] bool _enabled = true;
		[SerializeField] string _sortingLayerName = "Default";
		[SerializeField] int _sortingOrder;
		[SerializeField] Material[] _materials = new Material[0];
		[NonSerialized] bool _instanced;

		public bool enabled { get => _enabled; set => _enabled = value; }
		public string sortingLayerName { get => _sortingLayerName; set => _sortingLayerName = value ?? "Default"; }
		public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }

		// Sorting layer ids are handed out by name, "Default" being 0.
		public int sortingLayerID
		{
			get
			{
				if (!s_sortingLayers.Contains(_sortingLayerName))
					s_sortingLayers.Add(_sortingLayerName);
				return s_sortingLayers.IndexOf(_sortingLayerName);
			}
			set => _sortingLayerName = value >= 0 && value < s_sortingLayers.Count ? s_sortingLayers[value] : "Default";
		}

		// The renderer's own copy of its first material, made on first use, as in Unity.
		public Material material
		{
			get
			{
				if (_materials.Length == 0)
					_materials = new[] { new Material() };
				else if (!_instanced && _materials[0] != null)
					_materials[0] = Object.Instantiate(_materials[0]);
				_instanced = true;
				return _materials[0];
			}
		}

		/// <summary>
		/// Reading the materials gives a copy of the array holding the same material objects, while
		/// Unity gives instantiated copies of the materials themselves.
		/// </summary>
		public Material[] materials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
		public Material[] sharedMaterials => (Material[])_materials.Clone();
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite _sprite;
		[SerializeField] Color _color = Color.white;

		public Sprite sprite { get => _sprite; set => _sprite = value; }
		public Color color { get => _color; set => _color = value; }
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] _positions = new Vector3[0];
		[SerializeField] Gradient _colorGradient = new Gradient();
		[SerializeField] float _startWidth = 1f;

		public Gradient colorGradient { get => _colorGradient; set => _colorGradient = value; }
		public float startWidth => _startWidth;

		/// <summary>
		/// The number of positions here becomes the length of the array given, while Unity keeps
		/// positionCount and sets only that many positions.
		/// </summary>
		public void SetPositions(Vector3[] positions) => _positions = (Vector3[])positions.Clone();

		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, _positions.Length);
			Array.Copy(_positions, positions, n);
			return n;
		}
	}

	public sealed class MeshFilter : Component
	{
		/// <summary>
		/// A plain property here, while Unity's mesh getter gives the filter its own copy of the
		/// shared mesh on first use.
		/// </summary>
		public Mesh mesh { get; set; }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public Vector3[] normals { get; set; }
		public int[] triangles { get; set; }
	}

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys { get => (GradientColorKey[])_colorKeys.Clone(); set => _colorKeys = (GradientColorKey[])value.Clone(); }
		public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])_alphaKeys.Clone(); set => _alphaKeys = (GradientAlphaKey[])value.Clone(); }
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}
}
