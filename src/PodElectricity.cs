/*
 * Stretches a mesh between two points as the visual link for an ElectricPod. Init must run before
 * SetPoints: it fixes the depth of both endpoints and measures the mesh height as the unit length.
 * SetPoints then centres the object on the midpoint, turns it along the segment and scales it to
 * span the gap.
 */
using UnityEngine;
using iSlash;

public class PodElectricity : MonoBehaviour {
	private float _z;
	private float length;
	
	[Header("Linked Objects")]
	public MeshRenderer meshRenderer;

	private Vector3[] _points = new Vector3[2];
	public Vector3[] points {
		get {
			return _points;
		}
	}
	
	private Vector3 position = Vector3.zero;

	public void Init (ElectricPod pod, Transform parent, float z) {
		_z = position.z = _points[0].z = _points[1].z = z;
		length = meshRenderer.bounds.size.y;
		name = "Pod Electricity #" + pod.id;

		transform.parent = parent;
		SetActive(false);
	}
	
	public void SetPoints (Vector2 point1, Vector2 point2) {
		_points[0].x = point1.x;
		_points[0].y = point1.y;
		_points[1].x = point2.x;
		_points[1].y = point2.y;

		position.x = (point1.x + point2.x) * 0.5f;
		position.y = (point1.y + point2.y) * 0.5f;
		float size = Vector2.Distance(point1, point2) / length;

		transform.position = position;
		transform.rotation = Quaternion.Euler(0, 0, iSlash.Math.Angle2D(x1: 1, y1: 0, x2: point1.x - point2.x, y2: point1.y - point2.y) + 90);
		// Example: endpoints 2 apart with a unit length of 1 give size 2 and scale (1.7, 2, 2);
		// the width never drops below 0.5.
		transform.localScale = new Vector3(Mathf.Max(0.5f, size * 0.85f), size, size);
	}
	
	public void SetActive (bool active) {
		this.gameObject.SetActive(active);
	}

	public void Destroy () {
		Destroy(this.gameObject);
	}

	public Vector3 ConvertLocalPointToWorldPoint (Vector2 point) {
		return transform.parent.localToWorldMatrix.MultiplyPoint3x4(new Vector3(point.x, point.y, _z));
	}
}
