/*
 * Forwards DestroyStar to a Star assigned from code and destroys its own object in
 * AnimationDidFinish.
 */
using UnityEngine;

public class StarExplosionHelper : MonoBehaviour {

	[System.NonSerialized]
	public Star star;
	
	public void DestroyStar()
	{
		star.Destroy();
	}
	
	public void AnimationDidFinish()
	{
		Destroy (gameObject);
	}
}
