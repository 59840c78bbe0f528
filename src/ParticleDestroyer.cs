/*
 * Deactivates or destroys its object once its particle system, children included, has no live
 * particles, checking every half second while enabled. Before that it can send a named message to
 * another object. With AlsoDoWhenGameReset it also acts on the game reset event, subscribing in
 * OnEnable and unsubscribing on disable or destroy.
 */
using UnityEngine;
using System.Collections;

public class ParticleDestroyer : MonoBehaviour {

	private ParticleSystem particleSystem;
	public bool OnlyDeactivate = false;
	public bool AlsoDoWhenGameReset = false;

	/// <summary>
	/// Both are set from code; the message goes out only when both are non-null.
	/// </summary>
	[System.NonSerialized]
	public GameObject onCompleteReceiver = null;
	[System.NonSerialized]
	public string onCompleteMethod = null;
	
	void Awake()
	{
		particleSystem = GetComponent<ParticleSystem>();
	}
	
	IEnumerator CheckIfAlive ()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			
			if(!particleSystem.IsAlive(true))
			{
				OnParticleAnimDidFinish();
				break;
			}
		}
	}

	void OnParticleAnimDidFinish()
	{
		if (onCompleteReceiver != null && onCompleteMethod != null)
		{
			onCompleteReceiver.SendMessage(onCompleteMethod);
		}

		DoAction ();
	}

	void DoAction()
	{
		if (OnlyDeactivate)
		{
			gameObject.SetActive (false);
		}
		else
		{
			Destroy (gameObject);
		}
	}

	void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
		if (AlsoDoWhenGameReset) EventManager.OnGameReset += DoAction;
	}

	void OnDisable()
	{
		UnregisterEvents();
	}

	void OnDestroy ()
	{
		UnregisterEvents ();
	}

	void UnregisterEvents()
	{
		if (AlsoDoWhenGameReset) EventManager.OnGameReset -= DoAction;
	}
}
