using UnityEngine;

namespace iSlash
{
	/// <summary>
	/// Where a segment crosses a shape edge: the crossing (x, y), the first corner of the crossed
	/// edge (ox, oy) with its index and edge type. A zero x and y means "no crossing".
	/// </summary>
	public struct IntersectionPoint
	{
		public static readonly IntersectionPoint zero = new IntersectionPoint();

		public float x;
		public float y;
		public float ox;
		public float oy;
		public int index;
		public ShapePointType type;

		public IntersectionPoint(float x, float y, ShapePoint edgeStart)
		{
			this.x = x;
			this.y = y;
			this.ox = edgeStart.x;
			this.oy = edgeStart.y;
			this.index = edgeStart.index;
			this.type = edgeStart.type;
		}

		public Vector2 ToVector2()
		{
			return new Vector2(x, y);
		}

		public Vector3 ToVector3()
		{
			return new Vector3(x, y, 0);
		}

		/// <summary>
		/// Compares the crossings only, not the edges they lie on.
		/// </summary>
		public static bool EqualToPoint(IntersectionPoint point1, IntersectionPoint point2)
		{
			return point1.x == point2.x && point1.y == point2.y;
		}
	}
}
