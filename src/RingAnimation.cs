/*
 * Runs several ring sprites through the same fade and scale cycle, each starting after its own
 * delay. RingAnimationItem holds a ring's sprite and delay plus runtime state that is not
 * serialized. RingAnimation fills that state in Awake and advances each playing ring in Update.
 * Rings loop until Stop, after which each one ends at the close of its current cycle; Disable
 * hides them all at once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RingAnimationItem {
	public Transform sprite;
	public float delay = 0;
	
	[System.NonSerialized]
	public Material material;
	[System.NonSerialized]
	public Color color;
	[System.NonSerialized]
	public float time;
	[System.NonSerialized]
	public bool isPlaying;
}

public class RingAnimation : MonoBehaviour {

	public List<RingAnimationItem> rings;
	
	public float totalTime = 1f;
	
	// Timming
	public float appearTime = 0.375f;
	
	// Alpha
	public float startAlpha = 1f;
	public float endAlpha;
	
	// Scale
	public float startScale = 1f;
	public float endScale;
	
	private float appearRatio;
	private bool willStop;

	public bool autoPlay = true;

	void Awake()
	{
		foreach (var ring in rings)
		{
			Material mat = ring.sprite.GetComponent<SpriteRenderer>().material;
			
			Color color = mat.color;
			color.a = 0f;
			mat.color = color;
			
			ring.material = mat;
			ring.color = color;
			
			ring.sprite.localScale = new Vector3(startScale, startScale, 1f);
		}
		
		// appearTime 0.375 and totalTime 1 give 0.375, so alpha peaks 0.375 s after a ring's
		// delay.
		appearRatio = appearTime / totalTime;

		if (autoPlay)
		{
			Play();
		}
	}

	void Update()
	{
		foreach (var ring in rings)
		{
			if (!ring.isPlaying) continue;

			ring.time += Time.deltaTime;

			// A ring stays at alpha 0 until its time strictly exceeds its own delay.
			if (ring.time > ring.delay)
			{
				float progress = (ring.time - ring.delay) / totalTime;
				
				if (progress > 1f)
				{
					progress = 1f;
				}
				
				if (progress < appearRatio)
				{
					ring.color.a = Mathf.Lerp(0f, startAlpha, progress / appearRatio);
				}
				else
				{
					ring.color.a = Mathf.Lerp(startAlpha, endAlpha, (progress - appearRatio) / (1f - appearRatio));
				}
				
				ring.material.color = ring.color;
				
				float scale = Mathf.Lerp(startScale, endScale, progress);
				ring.sprite.localScale = new Vector3(scale, scale, 1f);

				if (progress == 1f)
				{
					if (willStop)
					{
						ring.isPlaying = false;
					}else
					{
						// Looping rewinds to the delay, so each ring waits its delay only once per
						// Play.
						ring.time = ring.delay;
					}
				}
			}
		}
	}
	
	public void Play()
	{
		// Restarting clears a pending Stop and rewinds every ring to zero, so delays apply again.
		willStop = false;

		foreach (var ring in rings)
		{
			ring.time = 0f;
			ring.isPlaying = true;
		}
	}
	
	public void Stop()
	{
		willStop = true;
	}

	public void Disable()
	{
		foreach (var ring in rings)
		{
			// Unlike Stop, this hides each ring at once and leaves its scale as it was.
			ring.isPlaying = false;
			
			ring.color.a = 0f;
			ring.material.color = ring.color;
		}
	}
}
