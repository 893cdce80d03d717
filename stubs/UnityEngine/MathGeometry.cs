// Stand-in for Unity's math types: Rect, Bounds, Ray and Plane.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Rect : IEquatable<Rect>
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public Vector2 size => new Vector2(width, height);
		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
		public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
		public float xMin { get => x; set { float oldMax = xMax; x = value; width = oldMax - x; } }
		public float yMin { get => y; set { float oldMax = yMax; y = value; height = oldMax - y; } }
		public float xMax { get => x + width; set => width = value - x; }
		public float yMax { get => y + height; set => height = value - y; }

		public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);
		/// <summary>
		/// Uses ==, so a NaN field makes Equals false even for the same Rect, whereas Unity's
		/// Rect.Equals compares with float.Equals, where NaN equals NaN.
		/// </summary>
		public bool Equals(Rect other) => this == other;
		public override bool Equals(object other) => other is Rect r && this == r;
		public override int GetHashCode() => HashCode.Combine(x, y, width, height);
		public override string ToString() => FormattableString.Invariant($"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})");
	}

	[Serializable]
	public partial struct Bounds : IEquatable<Bounds>
	{
		public Vector3 center, extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 max => center + extents;

		/// <summary>
		/// Goes through this stub's Vector3.Equals, so NaN components compare unequal here, unlike
		/// Unity.
		/// </summary>
		public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => center.GetHashCode() ^ (extents.GetHashCode() << 2);
		public override string ToString() => FormattableString.Invariant($"Center: {center}, Extents: {extents}");
	}

	[Serializable]
	public partial struct Ray
	{
		Vector3 m_Origin, m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin => m_Origin;
		public Vector3 direction => m_Direction;
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
		public override string ToString() => FormattableString.Invariant($"Origin: {m_Origin}, Dir: {m_Direction}");
	}

	[Serializable]
	public partial struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

		public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			if (Mathf.Approximately(along, 0)) { enter = 0; return false; }
			enter = -GetDistanceToPoint(ray.origin) / along;
			return enter > 0;
		}
		public override string ToString() => FormattableString.Invariant($"(normal:{normal}, distance:{distance:F1})");
	}
}
