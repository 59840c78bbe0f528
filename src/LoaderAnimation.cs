/*
 * Wraps an Animator: Awake sets its "Cut First" and "Short Back" flags from the inspector, and
 * Show and Hide fire triggers.
 */
using UnityEngine;
using System.Collections;
using Ixtefen;

public class LoaderAnimation : MonoBehaviour {

	private Animator animator;
	public bool playOnAwake = false;

	public bool playCutFirst = true;
	public bool playShortVersion = true;

	void Awake()
	{
		animator = GetComponent<Animator>();
		if (playCutFirst) animator.SetBool ("Cut First", true);
		if (playShortVersion) animator.SetBool ("Short Back", true);
		if (playOnAwake) Show ();
	}

	public void Show(float delay = 0)
	{
		// A delay of exactly zero fires at once; otherwise a coroutine first waits through
		// Utils.WaitForSecondsIgnoreTimeScale.
		if (delay == 0)
			animator.SetTrigger ("Show");
		else
			StartCoroutine(_Show(delay));
	}

	private IEnumerator _Show(float delay)
	{
		yield return StartCoroutine( Utils.WaitForSecondsIgnoreTimeScale(delay) );
		animator.SetTrigger ("Show");
	}
	
	public void Hide(bool withAnimation = true)
	{
		if (withAnimation) 
			animator.SetTrigger("Hide");
		else
			animator.SetTrigger("Hide Quick");
	}
}
