using UnityEngine;

namespace iSlash
{
	/// <summary>
	/// One corner of a shape outline in shape space. The type and cut describe the edge that starts
	/// at this point (towards the next one): type Iron marks an iron edge, a non-zero cut marks an
	/// edge made by a slice (1 leaves the point along the cut, -1 arrives at it, 2 both). A struct,
	/// so arrays of points are copied by value.
	/// </summary>
	public struct ShapePoint
	{
		public float x;
		public float y;
		public ShapePointType type;
		public int index;
		public int cut;

		public ShapePoint(float x, float y, ShapePointType type, int index, int cut = 0)
		{
			this.x = x;
			this.y = y;
			this.type = type;
			this.index = index;
			this.cut = cut;
		}

		public Vector2 ToVector2()
		{
			return new Vector2(x, y);
		}

		/// <summary>
		/// Rotates the point around the origin by angle degrees (counter-clockwise), keeping its
		/// type, index and cut.
		/// </summary>
		public static ShapePoint Rotate(ShapePoint point, float angle)
		{
			Vector2 rotated = Math.RotateVector(new Vector2(point.x, point.y), angle);

			point.x = rotated.x;
			point.y = rotated.y;

			return point;
		}

		public static float DistanceSquared(ShapePoint point1, ShapePoint point2)
		{
			float dx = point2.x - point1.x;
			float dy = point2.y - point1.y;

			return dx * dx + dy * dy;
		}

		public static ShapePoint operator +(ShapePoint point, Vector2 offset)
		{
			point.x += offset.x;
			point.y += offset.y;

			return point;
		}

		public static ShapePoint operator -(ShapePoint point, Vector2 offset)
		{
			point.x -= offset.x;
			point.y -= offset.y;

			return point;
		}
	}
}
