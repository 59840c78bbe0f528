/*
 * Drives one sprite ring through a repeating cycle: after an optional delay its alpha rises from 0
 * to startAlpha, then moves toward endAlpha, while its scale lerps from startScale to endScale.
 * Play starts the loop, and Stop either lets the current cycle finish or hides the ring at once.
 * Colour goes to the main colour or to "_TintColor", depending on useAdditeSprite.
 */
using UnityEngine;

public class InnerRingAnimation : MonoBehaviour {


	// Timming
	public float appearTime = 0.375f;
	public float totalTime = 0.75f;
	[Header("Timming")]
	public float delay;
	
	// Alpha
	[Header("Alpha")]
	public float startAlpha = 1f;
	public float endAlpha;
	
	// Scale
	[Header("Scale")]
	public float startScale = 1f;
	public float endScale;
	
	// Rotation
	[Header("Rotaion")]
	public float rotateSpeed;
	
	// Internal properties
	private Material material;
	private Color color;
	
	private bool isPlaying;
	private bool willStop;
	
	private float appearRatio;
	private float time;
	private float rotation;

	[Header("Settings")]
	public bool useAdditeSprite;
	
	public bool autoPlay;
	
	void Awake()
	{
		material = GetComponent<SpriteRenderer>().material;
		if(!useAdditeSprite)
		{
			color = material.color;
			color.a = 0f;
			material.color = color;
		}else
		{
			color = material.GetColor("_TintColor");
			color.a = 0f;
			material.SetColor("_TintColor", color);
		}
		
		transform.localScale = new Vector3(startScale, startScale, 1f);
	}
	
	void Start()
	{
		// Set here, after Awake, and before autoPlay starts; the defaults 0.375 / 0.75 give 0.5.
		appearRatio = appearTime / totalTime;
		if(autoPlay) Play ();
	}
	
	void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		
		float dt = Time.deltaTime;
		
		time += dt;
		// The delay applies once per Play, because each finished cycle rewinds time to delay, not
		// to zero.
		if (time < delay)
		{
			return;
		}
		
		float progress = (time - delay) / totalTime;
		
		if (progress > 1f)
		{
			progress = 1f;
		}
		
		// Alpha rises from 0 to startAlpha until appearRatio, then moves to endAlpha over the rest of the
		// cycle.
		if (progress < appearRatio)
		{
			color.a = Mathf.Lerp(0f, startAlpha, progress / appearRatio);
		}
		else
		{
			// With a ratio of 0.5, progress 0.75 is halfway through the fade, giving the midpoint
			// of startAlpha and endAlpha.
			color.a = Mathf.Lerp(startAlpha, endAlpha, (progress - appearRatio) / (1f - appearRatio));
		}
		
		if(!useAdditeSprite)
			material.color = color;
		else
			material.SetColor("_TintColor", color);
		
		float scale = Mathf.Lerp(startScale, endScale, progress);
		transform.localScale = new Vector3(scale, scale, 1f);
		
		if (rotateSpeed > 0f)
		{
			// Rotation accumulates across cycles in degrees per second, and Play does not reset
			// it.
			rotation += rotateSpeed * dt;
			transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
		}
		
		if (progress == 1f)
		{
			time = delay;
			
			// A deferred Stop only takes effect here, at the end of a full cycle.
			if (willStop)
			{
				willStop = false;
				isPlaying = false;
			}
		}
	}
	
	public void Play()
	{
		if (isPlaying)
		{
			return;
		}
		
		isPlaying = true;
		willStop = false;
		time = 0f;
	}
	
	public void Stop(bool immediately = false)
	{
		if (!isPlaying)
		{
			return;
		}
		
		willStop = true;
		
		// An immediate stop zeroes alpha but leaves scale and rotation where they were.
		if (immediately)
		{
			isPlaying = false;
			
			color.a = 0f;
			if(!useAdditeSprite)
				material.color = color;
			else
				material.SetColor("_TintColor", color);
		}
	}
}
