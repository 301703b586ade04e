// Stand-in for Unity's UnityEngine.Collider2D and UnityEngine.CircleCollider2D (the game's only shape is the circle).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] bool _isTrigger;
		[SerializeField] Vector2 _offset;

		public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }

		public Bounds bounds
		{
			get
			{
				float d = 2f * worldRadius;
				return new Bounds(transform.TransformPoint(_offset), new Vector3(d, d, 0f));
			}
		}

		// The shape in world space: the offset moves with the transform; a bare Collider2D is a point.
		internal Vector2 worldCenter => transform.TransformPoint(_offset);
		internal virtual float worldRadius => 0f;
	}

	public class CircleCollider2D : Collider2D
	{
		[SerializeField] float _radius = 0.5f;

		public float radius { get => _radius; set => _radius = value; }

		// As Unity: the radius scales with the larger of the lossy scale's x and y.
		internal override float worldRadius
		{
			get
			{
				var s = transform.lossyScale;
				return _radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}
	}
}
