// Stand-in for Unity's UnityEngine.Physics2D, ContactFilter2D, LayerMask and RaycastHit2D: overlaps, casts and
// trigger contacts between the circle colliders of active objects; no bodies, no forces.
// Simulate(step) finds the overlapping pairs of enabled colliders (touching counts; pairs on one GameObject and
// IgnoreCollision pairs never touch), keeps them as the contacts that IsTouching/GetContacts answer from, and sends
// OnTriggerEnter2D/Stay2D/Exit2D(other) to both GameObjects of a pair when either collider is a trigger. Unity
// also wants a Rigidbody2D on one of them; the game's code has none, so that rule is not applied. Nothing simulates
// on its own (the game calls Simulate). As with Unity's Physics2D.callbacksOnDisable (on by default), a collider that
// is disabled, deactivated or destroyed ends its contacts at once, with OnTriggerExit2D; like every message, it goes
// only to a GameObject that is active and not being destroyed.
// Queries (Overlap*, *CastAll) use the current transforms and, unlike contacts, see IgnoreCollision pairs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics2D
	{
		const int DefaultRaycastLayers = ~(1 << 2);   // all but Ignore Raycast
		const float Touch = 1e-5f;                     // tolerance for float noise: touching shapes overlap

		static readonly HashSet<(int, int)> s_ignored = new HashSet<(int, int)>();
		static List<(Collider2D a, Collider2D b)> s_contacts = new List<(Collider2D, Collider2D)>();
		static HashSet<(int, int)> s_contactKeys = new HashSet<(int, int)>();

		static (int, int) Key(Collider2D a, Collider2D b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		static List<Collider2D> Active()
		{
			var list = new List<Collider2D>();
			foreach (var c in Runtime.AllComponents())
				if (c is Collider2D col && col.enabled && col._gameObject.activeInHierarchy)
					list.Add(col);
			return list;
		}

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null)
				return;
			if (ignore)
				s_ignored.Add(Key(collider1, collider2));
			else
				s_ignored.Remove(Key(collider1, collider2));
		}

		public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
		{
			return collider1 != null && collider2 != null && s_ignored.Contains(Key(collider1, collider2));
		}

		public static bool Simulate(float step)
		{
			var colliders = Active();
			var centers = colliders.Select(c => c.worldCenter).ToArray();
			var radii = colliders.Select(c => c.worldRadius).ToArray();
			var contacts = new List<(Collider2D a, Collider2D b)>();
			var keys = new HashSet<(int, int)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider2D a = colliders[i], b = colliders[j];
					if (a._gameObject == b._gameObject || s_ignored.Contains(Key(a, b)))
						continue;
					if (Vector2.Distance(centers[i], centers[j]) <= radii[i] + radii[j] + Touch)
					{
						contacts.Add((a, b));
						keys.Add(Key(a, b));
					}
				}
			var before = s_contacts;
			var beforeKeys = s_contactKeys;
			s_contacts = contacts;
			s_contactKeys = keys;
			foreach (var (a, b) in contacts.ToArray())
				if (s_contactKeys.Contains(Key(a, b)))   // not ended by a message before it
					Send(a, b, beforeKeys.Contains(Key(a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			foreach (var (a, b) in before)
				if (!keys.Contains(Key(a, b)))
					Send(a, b, "OnTriggerExit2D");
			return true;
		}

		// Ends the contacts of the colliders that stopped (called by Behaviour.enabled, SetActive and Destroy);
		// destroying: the object being destroyed, whose colliders count as stopped.
		internal static void EndContacts(GameObject destroying = null)
		{
			var ended = s_contacts.FindAll(p => Stopped(p.a, destroying) || Stopped(p.b, destroying));
			foreach (var (a, b) in ended)
			{
				s_contacts.Remove((a, b));
				s_contactKeys.Remove(Key(a, b));
			}
			foreach (var (a, b) in ended)
				Send(a, b, "OnTriggerExit2D", destroying);
		}

		static bool Stopped(Collider2D c, GameObject destroying)
		{
			return c._destroyed || !c.enabled || !c._gameObject.activeInHierarchy || Within(c._gameObject, destroying);
		}

		static bool Within(GameObject go, GameObject root)
		{
			for (var t = go.transform; root != null && t != null; t = t._parent)
				if (ReferenceEquals(t, root.transform))
					return true;
			return false;
		}

		static void Send(Collider2D a, Collider2D b, string message, GameObject destroying = null)
		{
			if (!a.isTrigger && !b.isTrigger)
				return;
			foreach (var (to, other) in new[] { (a, b), (b, a) })
				if (!to._gameObject._destroyed && to._gameObject.activeInHierarchy && !Within(to._gameObject, destroying))
					Runtime.SendToAll(to._gameObject, message, other);
		}

		public static bool IsTouching(Collider2D collider1, Collider2D collider2)
		{
			return collider1 != null && collider2 != null && collider1.isActiveAndEnabled && collider2.isActiveAndEnabled
				&& s_contactKeys.Contains(Key(collider1, collider2));
		}

		public static int GetContacts(Collider2D collider, Collider2D[] colliders)
		{
			int n = 0;
			if (collider == null || !collider.isActiveAndEnabled)
				return 0;
			foreach (var (a, b) in s_contacts)
			{
				var other = ReferenceEquals(a, collider) ? b : ReferenceEquals(b, collider) ? a : null;
				if (other != null && other.isActiveAndEnabled && n < colliders.Length)
					colliders[n++] = other;
			}
			return n;
		}

		public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
		{
			int n = 0;
			if (collider == null || !collider.isActiveAndEnabled)
				return 0;
			Vector2 center = collider.worldCenter;
			float radius = collider.worldRadius;
			foreach (var other in Active())
				if (n < results.Length && other._gameObject != collider._gameObject && contactFilter.Accepts(other)
					&& Vector2.Distance(center, other.worldCenter) <= radius + other.worldRadius + Touch)
					results[n++] = other;
			return n;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			return Active().Where(c => InLayers(c, DefaultRaycastLayers)
				&& Vector2.Distance(point, c.worldCenter) <= radius + c.worldRadius + Touch).ToArray();
		}

		public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapCircleAll(point, 0f);

		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
		{
			Vector2 lo = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
			Vector2 hi = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
			return Active().Where(c =>
			{
				Vector2 p = c.worldCenter;
				var closest = new Vector2(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y));
				return InLayers(c, DefaultRaycastLayers) && Vector2.Distance(p, closest) <= c.worldRadius + Touch;
			}).ToArray();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) => Cast(origin, 0f, direction, distance);

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance) => Cast(origin, radius, direction, distance);

		// Sweeps a circle (a ray when radius is 0) along the direction; a collider the start overlaps is hit at
		// distance 0 (Unity's queriesStartInColliders). Hits are sorted by distance.
		static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance)
		{
			float length = Vector2.Distance(Vector2.zero, direction);
			Vector2 d = length > 0f ? direction / length : Vector2.zero;
			var hits = new List<RaycastHit2D>();
			foreach (var c in Active())
			{
				if (!InLayers(c, DefaultRaycastLayers))
					continue;
				Vector2 center = c.worldCenter, m = origin - center;
				float r = c.worldRadius + radius + Touch;
				float b = m.x * d.x + m.y * d.y, k = m.x * m.x + m.y * m.y - r * r, t = 0f;
				if (k > 0f)
				{
					float disc = b * b - k;
					if (b >= 0f || disc < 0f)
						continue;
					t = -b - Mathf.Sqrt(disc);
				}
				if (t > distance)
					continue;
				hits.Add(new RaycastHit2D { _collider = c, _distance = t });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static bool InLayers(Collider2D c, int mask) => (mask & (1 << c._gameObject.layer)) != 0;
	}

	public struct ContactFilter2D
	{
		public bool useTriggers;
		public bool useLayerMask;
		public LayerMask layerMask;

		public void SetLayerMask(LayerMask layerMask)
		{
			this.layerMask = layerMask;
			useLayerMask = true;
		}

		internal bool Accepts(Collider2D c)
		{
			return (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
		}
	}

	public struct LayerMask
	{
		int _mask;

		public int value { get => _mask; set => _mask = value; }

		public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };
	}

	public struct RaycastHit2D
	{
		internal Collider2D _collider;
		internal float _distance;

		public Collider2D collider => _collider;
		public float distance => _distance;
	}
}
