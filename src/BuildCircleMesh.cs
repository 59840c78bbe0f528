using UnityEngine;

/// <summary>
/// A flat disc mesh (a timer ring's fill) that is open from 0 degrees up to startAngle: setting
/// startAngle rebuilds the disc from startAngle round to 360.
/// </summary>
public class BuildCircleMesh : MonoBehaviour
{
	[SerializeField]
	private float radius = 1f;
	[SerializeField]
	private int segments = 64;

	private float _startAngle;
	private MeshFilter meshFilter;

	public float startAngle
	{
		get { return _startAngle; }
		set
		{
			_startAngle = value;
			Build();
		}
	}

	void Awake()
	{
		meshFilter = GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}

		Build();
	}

	/// <summary>
	/// A fan around the centre; the arc keeps at least one segment while any of it is left.
	/// </summary>
	void Build()
	{
		if (meshFilter == null)
		{
			return;
		}

		float sweep = Mathf.Clamp(360f - _startAngle, 0f, 360f);
		int count = Mathf.Max(1, (int)System.Math.Ceiling(segments * sweep / 360f));

		Vector3[] vertices = new Vector3[count + 2];
		Vector2[] uv = new Vector2[count + 2];
		int[] triangles = new int[count * 3];

		vertices[0] = Vector3.zero;
		uv[0] = new Vector2(0.5f, 0.5f);

		for (int i = 0; i <= count; i++)
		{
			float rad = (_startAngle + sweep * i / count) * Mathf.Deg2Rad;
			float x = Mathf.Cos(rad);
			float y = Mathf.Sin(rad);

			vertices[i + 1] = new Vector3(x * radius, y * radius, 0);
			uv[i + 1] = new Vector2(0.5f + x * 0.5f, 0.5f + y * 0.5f);
		}

		if (sweep > 0)
		{
			for (int i = 0; i < count; i++)
			{
				triangles[i * 3] = 0;
				triangles[i * 3 + 1] = i + 2;
				triangles[i * 3 + 2] = i + 1;
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = sweep > 0 ? triangles : new int[0];
		mesh.RecalculateBounds();

		meshFilter.sharedMesh = mesh;
	}
}
