/*
 * Draws a particle line between two points in two layers: closely spaced still sparks on this
 * object's system and sparser drifting glow on its first child's system. Counts scale with the
 * segment's length, and a small share is dropped at each end.
 */
using UnityEngine;

public class ShapeRegeneraionFx : MonoBehaviour {

	ParticleSystem ps1;
	ParticleSystem ps2;

    private Color32 c11 = new Color32(247, 255, 0, 185);
    private Color32 c12 = new Color32(136, 255, 0, 255);

    private Color32 c21 = new Color32(247, 255, 0, 125);
    private Color32 c22 = new Color32(136, 255, 0, 125);

	void Awake()
	{
		ps1 = GetComponent<ParticleSystem>();
        ps2 = transform.GetChild(0).GetComponent<ParticleSystem>();
	}

	public void Play(Vector3 point1, Vector3 point2)
	{
		gameObject.SetActive(true);

		float d = Vector3.Distance (point1, point2);

		// A length of 2 gives count1 60 and count11 1, so j runs from 1 to 58 and emits 58 sparks.
		// Below a length of about 1.67, nothing is trimmed.
		int count1 = Mathf.Max (5, (int)(d * 30f));
        int count11 = (int)(((float)count1) * 0.02f);

		for (int j = count11; j < count1-count11; j++)
		{
			var emitParams = new ParticleSystem.EmitParams();
			
			// j / count1 stays below 1, so no spark lands exactly on point2.
			emitParams.position = Vector3.Lerp(point1, point2, (float)j / (float)count1);
			
			emitParams.startSize = Random.Range(0.05f, 0.1f);
			emitParams.startLifetime = Random.Range(0.3f, 0.6f);
			emitParams.startColor = Color32.Lerp(c11, c12, Random.Range(0f, 1f));
			
			ps1.Emit(emitParams, 1);
		}

		int count2 = Mathf.Max (5, (int)(d * 20f));
        // Trimming here starts only at 50 particles, a length of 2.5; a length of 2 gives 40 glow
        // particles with none dropped.
        int count22 = (int)(((float)count2) * 0.02f);

		for (int j = count22; j < count2-count22; j++)
		{
			var emitParams = new ParticleSystem.EmitParams();
			
			emitParams.position = Vector3.Lerp(point1, point2, (float)j / (float)count2);
			
			emitParams.velocity = new Vector3( Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), 0);
			
			emitParams.startSize = Random.Range(0.1f, 0.3f);
			emitParams.startLifetime = Random.Range(0.75f, 1.5f);
			emitParams.startColor = Color32.Lerp(c21, c22, Random.Range(0f, 1f));
			
			ps2.Emit(emitParams, 1);
        }
	}	
}
