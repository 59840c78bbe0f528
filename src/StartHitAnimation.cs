/*
 * Init does nothing; OnAnimationComplete destroys the object.
 */
using UnityEngine;

public class StartHitAnimation : MonoBehaviour {

	public void Init(GameController gameController)
	{
	}

	void OnAnimationComplete()
	{
		Destroy (gameObject);
	}
}
