/*
 * Emits a one-shot grey smoke burst at random points inside an obstacle's triangulated polygon,
 * with the particle count scaled by the shape's area.
 */
using UnityEngine;
using iSlash;

public class ObstacleSmoke : MonoBehaviour {
	
	private ParticleSystem ps;
	
	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	public void Play(ObstacleShape obstacleShape)
	{
		int[] shapeTriangles;
		Vector3[] shapeVertices;
		
		Math.Triangulate (obstacleShape.shapePoints, out shapeVertices, out shapeTriangles);

		// At least 50 particles: area 0.1 gives 20, which is raised to 50, while area 1 gives 200.
		int count = Mathf.Max (50, (int)(obstacleShape.currentArea * 200f));

		for (int i = 0; i < count; i++)
		{
			float color = Random.Range(0f, 1f);

			var emitParams = new ParticleSystem.EmitParams();

            emitParams.position = Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices);
            // The sign factor is 2 or -1, so positive x speeds run 1 to 1.5 and negative ones 0.5
            // to 0.75.
            emitParams.velocity = new Vector3( Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 2f : -1f), Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 1f : -1f), -2f);
			
			emitParams.startSize = Random.Range(0.15f, 0.3f);
			emitParams.startLifetime = Random.Range(0.75f, 1.5f);
			// One random value sets all three channels, giving a grey between black and 120.
			emitParams.startColor = new Color32((byte)(120 * color), (byte)(120 * color), (byte)(120 * color), 255);
			emitParams.rotation = Random.Range(0f, 360f);
			ps.Emit(emitParams, 1);
		}
	}	
}
