// Stand-in for Unity's UnityEngine.Bounds (partial: the Physics2D part may add members beside it).
namespace UnityEngine
{
	public partial struct Bounds
	{
		Vector3 _center;
		Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
		public Vector3 min => _center - _extents;
		public Vector3 max => _center + _extents;

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}

		public override string ToString() => string.Format("Center: {0}, Extents: {1}", _center, _extents);
	}
}
