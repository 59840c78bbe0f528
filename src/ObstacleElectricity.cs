/*
 * Plays an electric burst over an obstacle's polygon in three timed steps, then hands cleanup to a
 * ParticleDestroyer on the same object. Init triangulates the shape and resets the step counter.
 * Update fires the next step once animTime passes its entry in stepTimes, emitting particles at
 * random points inside the polygon in numbers scaled by twice the shape's area.
 */
using UnityEngine;
using iSlash;

public class ObstacleElectricity : MonoBehaviour {

	private int step;
	private float animTime;
	
	private int[] shapeTriangles;
	private Vector3[] shapeVertices;
	private float shapeAreaFactor;

	/// <summary>
	/// Base counts per step. Sparkle and glow have only two entries, so step 2 emits electricity
	/// alone.
	/// </summary>
	private int[] electricityCount = { 20, 20, 10 };
	private int[] glowCount = { 40, 30 };
	private int[] sparkleCount = { 30, 20 };
	/// <summary>
	/// Start times in seconds. The last index is also the step that ends the animation, which keeps
	/// stepTimes[step+1] in range.
	/// </summary>
	private float[] stepTimes = { 0.0f, 0.15f, 0.30f };
	
	[Header("Linked Objects")]
	public ParticleSystem sparkle;
	public ParticleSystem glow;
	
	private ParticleSystem electricity;
	private ParticleDestroyer destroyer;

	private bool isPlaying = true;

	private Color32 sparkleColor1 = new Color32(94, 255, 255, 255);
	private Color32 sparkleColor2 = new Color32(255, 255, 255, 55);
	
	private Color32 glowColor1 = new Color32(0, 205, 255, 185);
	private Color32 glowColor2 = new Color32(37, 255, 255, 55);

	void Awake()
	{
		electricity = GetComponent<ParticleSystem>();
		destroyer = GetComponent<ParticleDestroyer>();
	}

	public void Init(ObstacleShape obstacleShape)
	{

		Math.Triangulate (obstacleShape.shapePoints, out shapeVertices, out shapeTriangles);
		// An area of 0.5 gives a factor of 1, so step 0 emits 20 electricity, 30 sparkle and 40
		// glow particles.
		shapeAreaFactor = obstacleShape.currentArea * 2;

		animTime = 0;
		// Starting at -1 lets the first Update with any elapsed time fire step 0, whose time is 0.
		step = -1;

		isPlaying = true;
	}

	void Update()
	{
		if (!isPlaying) return;

		animTime += Time.deltaTime;
		// At most one step fires per frame, even if a long frame passes several thresholds.
		if (stepTimes[step+1] < animTime)
		{
			step++;
			if(step < electricityCount.Length)
				EmitElectricity((int)(shapeAreaFactor * electricityCount[step]));
			
			if(step < sparkleCount.Length)
				EmitSparkle((int)(shapeAreaFactor * sparkleCount[step]));
			
			if(step < glowCount.Length)
				EmitGlow((int)(shapeAreaFactor * glowCount[step]));
			
			if(step == stepTimes.Length-1)
				OnAnimationDidFinish();
		}
	}

	private void OnAnimationDidFinish()
	{
		isPlaying = false;
		// Enabling the destroyer runs its OnEnable, which starts polling until the particles have
		// died.
		destroyer.enabled = true;
	}

	private void EmitElectricity(int count)
	{
		for (int i = 0; i < count; i++)
		{
			var emitParams = new ParticleSystem.EmitParams();
			
			emitParams.position = Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices);
			
			emitParams.velocity = new Vector3(Random.Range(0.05f, 0.1f) * (Random.Range(0, 2) == 0 ? 1f : -1f), Random.Range(0.05f, 0.1f) * (Random.Range(0, 2) == 0 ? 1f : -1f), - Random.Range(0.05f, 0.1f));

			emitParams.startSize = Random.Range(0.25f, 1f);
			emitParams.startLifetime = Random.Range(0.5f, 1f);
			emitParams.startColor = new Color32(83, 255, 255, 255);

			electricity.Emit(emitParams, 1);
		}
		
		// Rotation is randomized again for every live electricity particle, including those from
		// earlier steps.
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[electricity.particleCount];
		int particleCount = electricity.GetParticles(particles);
		
		for (int i = 0; i < particleCount; i++)
		{
			particles[i].rotation = Random.Range(0f, 360f);
		}
		
		electricity.SetParticles(particles, particleCount);
	}

	private void EmitSparkle(int count)
	{
		for (int i = 0; i < count; i++)
		{
			// factor runs from 0 toward 1 across the batch, so colours shade from sparkleColor1
			// toward sparkleColor2 without reaching it.
			float factor = (float)i / count;

			var emitParams = new ParticleSystem.EmitParams();

			emitParams.position = Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices);

            emitParams.velocity = new Vector3(Random.Range(0.1f, 0.5f) * (Random.Range(0, 2) == 0 ? 1f : -1f), Random.Range(0.1f, 0.5f) * (Random.Range(0, 2) == 0 ? 1f : -1f), -Random.Range(0.1f, 1f));

			emitParams.startSize = Random.Range(0.05f, 0.2f);
			emitParams.startLifetime = Random.Range(1f, 2.5f);
			emitParams.startColor = Color32.Lerp(sparkleColor1, sparkleColor2, factor); 

			sparkle.Emit(emitParams, 1);
		}
        }
	private void EmitGlow(int count)
	{
		for (int i = 0; i < count; i++)
		{
			float factor = (float)i / count; 
			var emitParams = new ParticleSystem.EmitParams();

			emitParams.position = Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices);

            emitParams.velocity = new Vector3(Random.Range(0.00f, 0.3f) * (Random.Range(0, 2) == 0 ? 1f : -1f), Random.Range(0.00f, 0.3f) * (Random.Range(0, 2) == 0 ? 1f : -1f), -Random.Range(0.00f, 0.3f));

			emitParams.startSize = Random.Range(0.25f, 0.5f);
			emitParams.startLifetime = Random.Range(1f, 2f);
			emitParams.startColor = Color32.Lerp(glowColor1, glowColor2, factor); 

			glow.Emit(emitParams, 1);
		}
	}

	private void DestroyGameObject()
	{
		Destroy(gameObject);
	}
}
