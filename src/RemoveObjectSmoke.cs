/*
 * Emits grey smoke either over a boundary shape's whole polygon or as a small puff around one
 * point. Both Play overloads feed EmitParticle, which uses the same random speed, size, lifetime,
 * shade and rotation rules for every particle.
 */
using UnityEngine;
using iSlash;
using Ixtefen;

public class RemoveObjectSmoke : MonoBehaviour {
	
	private ParticleSystem ps;
	
	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	public void Play(BoundaryShape boundaryShape)
	{
		int[] shapeTriangles;
		Vector3[] shapeVertices;

		// The object moves to the shape's position before points inside the shape are sampled.
		transform.position = boundaryShape.position;
		Math.Triangulate (boundaryShape.shapePoints, out shapeVertices, out shapeTriangles);

		// At least 50 particles, otherwise 200 per unit of area.
		int count = Mathf.Max (50, (int)(boundaryShape.currentArea * 200f));
		
		for (int i = 0; i < count; i++)
		{
			EmitParticle(Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices));
		}
	}

	public void Play(Vector3 position)
	{
		for (int i = 0; i < 20; i++)
		{
			// Twenty particles, each offset by up to 0.2 on x and y, each offset multiplied by
			// Utils.PlusOrMinus().
			EmitParticle(position + new Vector3(Random.Range(0, 0.2f) * Utils.PlusOrMinus(), Random.Range(0, 0.2f) * Utils.PlusOrMinus(), 0));
		}
	}

	private void EmitParticle(Vector3 position)
	{
		float color = Random.Range (0f, 1f);
		
		var emitParams = new ParticleSystem.EmitParams();
		
		emitParams.position = position;
		
		// Positive x speeds run 1 to 1.5 and negative ones 0.5 to 0.75; z is fixed at -2.
		emitParams.velocity = new Vector3( Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 2f : -1f), Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 1f : -1f), -2f);
		
		emitParams.startSize = Random.Range(0.5f, 1.25f);
		emitParams.startLifetime = Random.Range(0.75f, 1.5f);
		emitParams.startColor = new Color32((byte)(120 * color), (byte)(120 * color), (byte)(120 * color), 255);
		emitParams.rotation = Random.Range(0f, 360f);
		ps.Emit(emitParams, 1);
	}
}
