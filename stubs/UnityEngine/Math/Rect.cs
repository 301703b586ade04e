// Stand-in for Unity's UnityEngine.Rect and UnityEngine.RangeInt.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		float _x, _y, _width, _height;

		public Rect(float x, float y, float width, float height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public float x { get => _x; set => _x = value; }
		public float width { get => _width; set => _width = value; }
		public float height { get => _height; set => _height = value; }
		public Vector2 position => new Vector2(_x, _y);
		public Vector2 center => new Vector2(_x + _width / 2f, _y + _height / 2f);
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);
		/// <summary>
		/// Lesser edge even for a negative width; in Unity xMin is always x.
		/// </summary>
		public float xMin => Math.Min(_x, _x + _width);
		public float xMax => Math.Max(_x, _x + _width);
		public float yMin => Math.Min(_y, _y + _height);
		public float yMax => Math.Max(_y, _y + _height);

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
	}

	public struct RangeInt
	{
		public int start;
		public int length;

		public RangeInt(int start, int length)
		{
			this.start = start;
			this.length = length;
		}

		public int end => start + length;
	}
}
