/*
 * Starts iTween camera fades that ignore the time scale, so they run even with a time scale of
 * zero; both calls return early while guiTex is null.
 */
using UnityEngine;

public class CameraFade : MonoBehaviour {
	
	Color defaultColor;
	GUITexture guiTex;
			
	void Awake()
	{
	}
	
	public void FadeTo(float amount, float duration)
	{
		if (guiTex == null) return;
		
		iTween.CameraFadeTo(iTween.Hash(
			"amount", amount, 
			"time", duration,
			"ignoretimescale", true));
	}
	
	public void FadeFrom(float amount, float duration)
	{
		if (guiTex == null) return;
		
		guiTex.color = defaultColor;
		
		iTween.CameraFadeFrom(iTween.Hash(
			"amount", amount,
			"time", duration,
			"ignoretimescale", true));
	}
}
