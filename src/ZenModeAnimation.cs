/*
 * Sets the label to "ZEN MODE", plays the Animator state "Stage Complete" on awake, and
 * self-destroys in OnAnimComplete.
 */
using UnityEngine;

public class ZenModeAnimation : MonoBehaviour {

	public TMPro.TextMeshPro label;

	void Awake()
	{
		label.text = "ZEN MODE";
		gameObject.GetComponent<Animator>().Play("Stage Complete");
	}

	void PlayVoiceOver()
	{

	}

	void OnAnimComplete()
	{
	        Destroy (gameObject);
	}
}
