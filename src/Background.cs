/*
 * Scales the background uniformly so it covers the orthographic view from Device, multiplied by
 * scaleFactor.
 */
using UnityEngine;

public class Background : MonoBehaviour {
	
	[Header("Linked Objects")]
	public MeshRenderer bgRenderer;

	public Vector2 size = new Vector2(692, 1024);
	public float scaleFactor = 1;

	void Awake()
	{
		UpdateContent();
	}
	
	public void SetScaleFactor(float scaleFactor)
	{
		this.scaleFactor = scaleFactor;
		UpdateContent();
	}
	
	private void UpdateContent()
	{
		float xScale = this.size.x / 100f / Device.orthoScreenWidth;
		float yScale = this.size.y / 100f / Device.orthoScreenHeight;
		float finalScale;
		
		// Inverting the smaller ratio covers both axes: a 692x1024 image against a 5.625x10 view
		// gives 1.23 and 1.024, so the scale is 1/1.024 ≈ 0.98.
		if (xScale < yScale) finalScale = 1 / xScale;
		else finalScale = 1f / yScale;
		
		// apply custom scale
		finalScale *= this.scaleFactor;
		
		this.transform.localScale = new Vector3(finalScale, finalScale, finalScale);
	}
	
	public void SetReceiveShadow(bool enabled)
	{
		this.bgRenderer.receiveShadows = enabled;
	}
}
