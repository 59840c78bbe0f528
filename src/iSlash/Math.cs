using System.Collections.Generic;
using UnityEngine;

namespace iSlash
{
	/// <summary>
	/// The game's 2D geometry: segments, circles and polygons given as ShapePoint outlines (closed:
	/// the last point joins the first), and the path helpers of moving objects. Angles are in
	/// degrees.
	/// </summary>
	public static class Math
	{
		#region Vectors
		public static float DistanceSquared(Vector2 point1, Vector2 point2)
		{
			float dx = point2.x - point1.x;
			float dy = point2.y - point1.y;

			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Rotates counter-clockwise around the origin.
		/// </summary>
		public static Vector2 RotateVector(Vector2 vector, float angle)
		{
			float rad = angle * Mathf.Deg2Rad;
			float cos = Mathf.Cos(rad);
			float sin = Mathf.Sin(rad);

			return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
		}

		/// <summary>
		/// Angle from the vector (x1, y1) to the vector (x2, y2), in (-180, 180].
		/// </summary>
		public static float Angle2D(float x1, float y1, float x2, float y2)
		{
			float angle = (Mathf.Atan2(y2, x2) - Mathf.Atan2(y1, x1)) * Mathf.Rad2Deg;

			if (angle > 180f)
			{
				angle -= 360f;
			}
			else if (angle <= -180f)
			{
				angle += 360f;
			}

			return angle;
		}

		/// <summary>
		/// The angle at b between the lines b-a and b-c, in [0, 180].
		/// </summary>
		public static float AngleBetweenTwoLines(Vector2 a, Vector2 b, Vector2 c)
		{
			Vector2 ba = a - b;
			Vector2 bc = c - b;

			float cross = ba.x * bc.y - ba.y * bc.x;
			float dot = ba.x * bc.x + ba.y * bc.y;

			return Mathf.Abs(Mathf.Atan2(cross, dot)) * Mathf.Rad2Deg;
		}

		public static Vector2 GetVectorPerpendicular(Vector2 vector)
		{
			return new Vector2(-vector.y, vector.x);
		}

		/// <summary>
		/// Mirrors the vector about a line of the given direction: the part along the line stays,
		/// the part across it flips.
		/// </summary>
		public static Vector2 ReflectVector(Vector2 vector, Vector2 line)
		{
			float lengthSqr = line.x * line.x + line.y * line.y;
			if (lengthSqr == 0)
			{
				return vector;
			}

			float along = (vector.x * line.x + vector.y * line.y) / lengthSqr;

			return new Vector2(2f * along * line.x - vector.x, 2f * along * line.y - vector.y);
		}
		#endregion

		#region Segments
		/// <summary>
		/// Crossing of the segment point1-point2 with the edge point3-point4. The edge counts from
		/// point3 up to, not including, point4, so a cut through a corner meets one edge only. The
		/// tolerance lengthens the first segment at both ends by that share of its length.
		/// </summary>
		public static bool SegmentsIntersection(Vector2 point1, Vector2 point2, ShapePoint point3, ShapePoint point4, out IntersectionPoint intersection, float tolerance = 0f)
		{
			float t, u;
			if (SegmentsParameters(point1, point2, new Vector2(point3.x, point3.y), new Vector2(point4.x, point4.y), out t, out u) &&
				t >= -tolerance && t <= 1f + tolerance && u >= 0f && u < 1f)
			{
				intersection = new IntersectionPoint(point3.x + (point4.x - point3.x) * u, point3.y + (point4.y - point3.y) * u, point3);
				return true;
			}

			intersection = IntersectionPoint.zero;
			return false;
		}

		public static bool SegmentsIntersection(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4, out Vector2 intersection)
		{
			float t, u;
			if (SegmentsParameters(point1, point2, point3, point4, out t, out u) && t >= 0f && t <= 1f && u >= 0f && u <= 1f)
			{
				intersection = point1 + (point2 - point1) * t;
				return true;
			}

			intersection = Vector2.zero;
			return false;
		}

		/// <summary>
		/// Line parameters of the crossing: point1 + (point2 - point1) * t = point3 + (point4 -
		/// point3) * u. False for parallel lines.
		/// </summary>
		static bool SegmentsParameters(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4, out float t, out float u)
		{
			float rx = point2.x - point1.x, ry = point2.y - point1.y;
			float sx = point4.x - point3.x, sy = point4.y - point3.y;

			float denominator = rx * sy - ry * sx;
			if (denominator == 0)
			{
				t = u = 0;
				return false;
			}

			float qx = point3.x - point1.x, qy = point3.y - point1.y;

			t = (qx * sy - qy * sx) / denominator;
			u = (qx * ry - qy * rx) / denominator;

			return true;
		}

		/// <summary>
		/// First edge of the outline that the segment crosses.
		/// </summary>
		public static bool SegmentCollidesSegments(ShapePoint[] points, Vector2 point1, Vector2 point2, out Vector2 collidePoint)
		{
			int count = points.Length;
			for (int i = 0; i < count; i++)
			{
				if (SegmentsIntersection(point1, point2, points[i].ToVector2(), points[(i + 1) % count].ToVector2(), out collidePoint))
				{
					return true;
				}
			}

			collidePoint = Vector2.zero;
			return false;
		}

		static Vector2 ClosestPointOnSegment(Vector2 point, Vector2 point1, Vector2 point2)
		{
			Vector2 segment = point2 - point1;
			float lengthSqr = segment.x * segment.x + segment.y * segment.y;
			if (lengthSqr == 0)
			{
				return point1;
			}

			float t = Mathf.Clamp01(((point.x - point1.x) * segment.x + (point.y - point1.y) * segment.y) / lengthSqr);

			return point1 + segment * t;
		}
		#endregion

		#region Circles
		/// <summary>
		/// True when the circle reaches the segment; collidePoint is the segment's nearest point to
		/// the centre.
		/// </summary>
		public static bool CircleCollidesSegment(Vector2 center, float radius, Vector2 point1, Vector2 point2, out Vector2 collidePoint)
		{
			collidePoint = ClosestPointOnSegment(center, point1, point2);

			if (DistanceSquared(center, collidePoint) <= radius * radius)
			{
				return true;
			}

			collidePoint = Vector2.zero;
			return false;
		}

		public static bool CircleCollidesSegment(Vector2 center, float radius, Vector2 point1, Vector2 point2)
		{
			Vector2 collidePoint;
			return CircleCollidesSegment(center, radius, point1, point2, out collidePoint);
		}

		public static bool CircleCollidesSegments(ShapePoint[] points, Vector2 center, float radius)
		{
			int count = points.Length;
			for (int i = 0; i < count; i++)
			{
				if (CircleCollidesSegment(center, radius, points[i].ToVector2(), points[(i + 1) % count].ToVector2()))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// How far a circle overlaps the outline. With inside set the circle belongs inside the
		/// outline (a boundary), otherwise outside it (an obstacle). For each edge the overlap is the
		/// distance the centre must move to clear that edge on its own side; the deepest overlap
		/// beyond the running distance replaces distance and intersectionVector, the vector the
		/// centre must move back by (position - intersectionVector clears the edge). Returns true
		/// when this call found a deeper overlap.
		/// </summary>
		public static bool CircleSegmentIntersectionVector(ShapePoint[] points, bool inside, Vector2 position, float radius, ref float distance, ref Vector2 intersectionVector)
		{
			if (points == null || points.Length < 2)
			{
				return false;
			}

			bool centerInside = PointInPolygon(position, points);
			bool rightSide = centerInside == inside;

			bool found = false;
			int count = points.Length;
			for (int i = 0; i < count; i++)
			{
				Vector2 closest = ClosestPointOnSegment(position, points[i].ToVector2(), points[(i + 1) % count].ToVector2());
				Vector2 toCenter = position - closest;
				float d = toCenter.magnitude;

				float overlap = rightSide ? radius - d : radius + d;
				if (overlap <= 0 || overlap <= distance)
				{
					continue;
				}

				Vector2 direction;
				if (d > 0)
				{
					direction = toCenter / d;
				}
				else
				{
					// On the edge itself: use the edge normal.
					Vector2 edge = points[(i + 1) % count].ToVector2() - points[i].ToVector2();
					direction = GetVectorPerpendicular(edge).normalized;
				}

				// The centre moves to closest + direction * radius on its own side, or across the
				// edge when it is on the wrong side.
				Vector2 target = rightSide ? closest + direction * radius : closest - direction * radius;

				distance = overlap;
				intersectionVector = position - target;
				found = true;
			}

			return found;
		}
		#endregion

		#region Polygons
		/// <summary>
		/// Even-odd test: a point on an edge may fall either way.
		/// </summary>
		public static bool PointInPolygon(Vector2 point, ShapePoint[] polygon)
		{
			bool inside = false;
			int count = polygon.Length;

			for (int i = 0, j = count - 1; i < count; j = i++)
			{
				ShapePoint pi = polygon[i];
				ShapePoint pj = polygon[j];

				if ((pi.y > point.y) != (pj.y > point.y) &&
					point.x < (pj.x - pi.x) * (point.y - pi.y) / (pj.y - pi.y) + pi.x)
				{
					inside = !inside;
				}
			}

			return inside;
		}

		/// <summary>
		/// Shoelace area, always positive whatever the winding.
		/// </summary>
		public static float ShapeArea(ShapePoint[] points)
		{
			return Mathf.Abs(SignedArea(points));
		}

		/// <summary>
		/// Positive for counter-clockwise outlines.
		/// </summary>
		static float SignedArea(ShapePoint[] points)
		{
			float area = 0;
			int count = points.Length;

			for (int i = 0; i < count; i++)
			{
				ShapePoint p1 = points[i];
				ShapePoint p2 = points[(i + 1) % count];
				area += p1.x * p2.y - p2.x * p1.y;
			}

			return area * 0.5f;
		}

		/// <summary>
		/// Centroid of the polygon's area; the mean of the corners when the area is zero.
		/// </summary>
		public static Vector2 GetShapeCenter(ShapePoint[] points)
		{
			int count = points.Length;
			float area = SignedArea(points);

			if (area == 0)
			{
				Vector2 sum = Vector2.zero;
				for (int i = 0; i < count; i++)
				{
					sum += points[i].ToVector2();
				}

				return count > 0 ? sum / count : sum;
			}

			float cx = 0, cy = 0;
			for (int i = 0; i < count; i++)
			{
				ShapePoint p1 = points[i];
				ShapePoint p2 = points[(i + 1) % count];
				float cross = p1.x * p2.y - p2.x * p1.y;

				cx += (p1.x + p2.x) * cross;
				cy += (p1.y + p2.y) * cross;
			}

			return new Vector2(cx / (6f * area), cy / (6f * area));
		}

		public static Rect GetBound(ShapePoint[] points)
		{
			if (points.Length == 0)
			{
				return new Rect(0, 0, 0, 0);
			}

			float minX = points[0].x, maxX = points[0].x;
			float minY = points[0].y, maxY = points[0].y;

			for (int i = 1; i < points.Length; i++)
			{
				minX = Mathf.Min(minX, points[i].x);
				maxX = Mathf.Max(maxX, points[i].x);
				minY = Mathf.Min(minY, points[i].y);
				maxY = Mathf.Max(maxY, points[i].y);
			}

			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// Ear-clipping triangulation of the outline. vertices are the outline points at z 0, and
		/// triangles index them in the outline's own winding.
		/// </summary>
		public static void Triangulate(ShapePoint[] points, out Vector3[] vertices, out int[] triangles)
		{
			int count = points.Length;

			vertices = new Vector3[count];
			Vector2[] points2D = new Vector2[count];
			for (int i = 0; i < count; i++)
			{
				vertices[i] = new Vector3(points[i].x, points[i].y, 0);
				points2D[i] = points[i].ToVector2();
			}

			triangles = Triangulate(points2D);
		}

		/// <summary>
		/// Ear clipping: each triangle keeps the winding of the outline. A degenerate outline
		/// (crossing edges, zero area) is closed with a fan of what is left.
		/// </summary>
		public static int[] Triangulate(Vector2[] points)
		{
			int count = points.Length;
			if (count < 3)
			{
				return new int[0];
			}

			float area = 0;
			for (int i = 0; i < count; i++)
			{
				Vector2 p1 = points[i];
				Vector2 p2 = points[(i + 1) % count];
				area += p1.x * p2.y - p2.x * p1.y;
			}
			float winding = area >= 0 ? 1f : -1f;

			List<int> remaining = new List<int>(count);
			for (int i = 0; i < count; i++)
			{
				remaining.Add(i);
			}

			List<int> triangles = new List<int>((count - 2) * 3);

			int guard = count * count;
			int index = 0;
			while (remaining.Count > 3 && guard-- > 0)
			{
				int n = remaining.Count;
				int prev = remaining[(index + n - 1) % n];
				int curr = remaining[index % n];
				int next = remaining[(index + 1) % n];

				if (IsEar(points, remaining, prev, curr, next, winding))
				{
					triangles.Add(prev);
					triangles.Add(curr);
					triangles.Add(next);
					remaining.RemoveAt(index % n);
					index = index % remaining.Count;
				}
				else
				{
					index = (index + 1) % n;
				}
			}

			// What is left is the last triangle, or a fan over a degenerate rest.
			for (int i = 1; i + 1 < remaining.Count; i++)
			{
				triangles.Add(remaining[0]);
				triangles.Add(remaining[i]);
				triangles.Add(remaining[i + 1]);
			}

			return triangles.ToArray();
		}

		static bool IsEar(Vector2[] points, List<int> remaining, int prev, int curr, int next, float winding)
		{
			Vector2 a = points[prev], b = points[curr], c = points[next];

			float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
			if (cross * winding <= 0)
			{
				return false;
			}

			for (int i = 0; i < remaining.Count; i++)
			{
				int k = remaining[i];
				if (k == prev || k == curr || k == next)
				{
					continue;
				}

				if (PointInTriangle(points[k], a, b, c))
				{
					return false;
				}
			}

			return true;
		}

		static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
		{
			float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
			float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
			float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);

			bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
			bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;

			return !(hasNegative && hasPositive);
		}

		/// <summary>
		/// A uniformly random point of the triangulated area: a triangle picked by its area, then a
		/// point inside it.
		/// </summary>
		public static Vector3 GetRandomPointInPolygon(int[] triangles, Vector3[] vertices)
		{
			int triangleCount = triangles.Length / 3;
			if (triangleCount == 0)
			{
				return vertices.Length > 0 ? vertices[0] : Vector3.zero;
			}

			float[] areas = new float[triangleCount];
			float total = 0;
			for (int i = 0; i < triangleCount; i++)
			{
				Vector3 a = vertices[triangles[i * 3]], b = vertices[triangles[i * 3 + 1]], c = vertices[triangles[i * 3 + 2]];
				total += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) * 0.5f;
				areas[i] = total;
			}

			float pick = Random.Range(0f, total);
			int triangle = 0;
			while (triangle < triangleCount - 1 && areas[triangle] < pick)
			{
				triangle++;
			}

			float r1 = Random.Range(0f, 1f);
			float r2 = Random.Range(0f, 1f);
			if (r1 + r2 > 1f)
			{
				r1 = 1f - r1;
				r2 = 1f - r2;
			}

			Vector3 v0 = vertices[triangles[triangle * 3]];
			Vector3 v1 = vertices[triangles[triangle * 3 + 1]];
			Vector3 v2 = vertices[triangles[triangle * 3 + 2]];

			return v0 + (v1 - v0) * r1 + (v2 - v0) * r2;
		}

		/// <summary>
		/// The plane through the cut line (at z 0) and the camera, which sits on the z axis at
		/// cameraDistance in front of the shapes.
		/// </summary>
		public static Plane MakeSlicePlane(Vector2 point1, Vector2 point2, float cameraDistance)
		{
			return new Plane(new Vector3(point1.x, point1.y, 0), new Vector3(point2.x, point2.y, 0), new Vector3(0, 0, -cameraDistance));
		}
		#endregion

		#region Paths
		/// <summary>
		/// Length of the polyline through the points.
		/// </summary>
		public static float LineLength(Vector3[] path)
		{
			float length = 0;

			for (int i = 1; i < path.Length; i++)
			{
				length += Vector3.Distance(path[i - 1], path[i]);
			}

			return length;
		}

		/// <summary>
		/// The point at percent (0..1) of the polyline's length.
		/// </summary>
		public static Vector3 PointOnLine(Vector3[] path, float totalLength, float percent)
		{
			if (path.Length == 1 || percent <= 0)
			{
				return path[0];
			}

			float target = totalLength * percent;
			float travelled = 0;

			for (int i = 1; i < path.Length; i++)
			{
				float segment = Vector3.Distance(path[i - 1], path[i]);
				if (travelled + segment >= target && segment > 0)
				{
					return Vector3.Lerp(path[i - 1], path[i], (target - travelled) / segment);
				}

				travelled += segment;
			}

			return path[path.Length - 1];
		}

		/// <summary>
		/// Moves deltaPosition along the spline from percent, stepping 1/segments of the spline
		/// parameter at a time, and returns the new percent; dPosition is the distance actually
		/// covered (it stops at the ends, 0 and 1). A negative deltaPosition moves back.
		/// </summary>
		public static float SplinePercentWithConstantSpeed(Vector3[] path, float percent, float deltaPosition, int segments, out float dPosition)
		{
			dPosition = 0;
			if (deltaPosition == 0 || segments <= 0)
			{
				return percent;
			}

			float step = (deltaPosition > 0 ? 1f : -1f) / segments;
			float target = Mathf.Abs(deltaPosition);
			float covered = 0;

			Vector3 last = iTween.PointOnPath(path, percent);
			while (covered < target)
			{
				float nextPercent = Mathf.Clamp01(percent + step);
				if (nextPercent == percent)
				{
					break;
				}

				Vector3 next = iTween.PointOnPath(path, nextPercent);
				float distance = Vector3.Distance(last, next);

				// The last step is cut to the share that is still needed.
				if (covered + distance > target && distance > 0)
				{
					nextPercent = percent + (nextPercent - percent) * (target - covered) / distance;
					distance = target - covered;
				}

				covered += distance;
				percent = nextPercent;
				last = next;
			}

			dPosition = deltaPosition > 0 ? covered : -covered;
			return percent;
		}
		#endregion
	}
}
