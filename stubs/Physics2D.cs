// Stand-in for the Unity engine's physics: 2D circle and box colliders that overlap and circle-cast
// tests see; 3D raycasts never hit, as this world holds no 3D colliders. No bodies are simulated.
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Component
	{
		public Vector2 offset;

		internal Vector2 center => (Vector2)transform.position + offset;

		// Distance along the direction (a unit vector) at which a circle moving from the origin first
		// touches this collider: 0 when it starts inside, -1 when it stays clear within the distance.
		internal virtual float Cast(Vector2 origin, float radius, Vector2 direction, float distance) => -1f;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override float Cast(Vector2 origin, float r, Vector2 direction, float distance)
		{
			Vector2 p = origin - center;
			float reach = radius + r;
			float c = p.sqrMagnitude - reach * reach;
			if (c <= 0f) return 0f;
			float b = p.x * direction.x + p.y * direction.y;
			float disc = b * b - c;
			if (disc < 0f) return -1f;
			float t = -b - Mathf.Pow(disc, 0.5f);
			return t >= 0f && t <= distance ? t : -1f;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		internal override float Cast(Vector2 origin, float r, Vector2 direction, float distance)
		{
			Vector2 p = origin - center;
			float[] pos = { p.x, p.y }, dir = { direction.x, direction.y }, half = { size.x / 2f + r, size.y / 2f + r };
			float near = 0f, far = distance;
			for (int i = 0; i < 2; i++)
			{
				if (Mathf.Abs(dir[i]) < 1E-06f)
				{
					if (Mathf.Abs(pos[i]) > half[i]) return -1f;
					continue;
				}
				float t1 = (-half[i] - pos[i]) / dir[i], t2 = (half[i] - pos[i]) / dir[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			return near <= far ? near : -1f;
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public float distance;
	}

	public static class Physics2D
	{
		public static Collider2D OverlapCircle(Vector2 point, float radius) =>
			Engine.Live<Collider2D>().FirstOrDefault(c => c.Cast(point, radius, Vector2.zero, 0f) == 0f);

		/// <summary>Hits nearest first, colliders that the circle starts in included.</summary>
		public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance)
		{
			RaycastHit2D[] hits = Engine.Live<Collider2D>()
				.Select(c => new RaycastHit2D { collider = c, distance = c.Cast(origin, radius, direction.normalized, distance) })
				.Where(h => h.distance >= 0f).OrderBy(h => h.distance).Take(results.Length).ToArray();
			hits.CopyTo(results, 0);
			return hits.Length;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default;
			return false;
		}
	}
}
