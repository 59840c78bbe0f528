using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Full-screen "please wait" shown while the screen is locked: a dark background and a spinner
/// turning on unscaled time. Hide fades it out, tells its owner with OnWaitIndicatorInvisible and
/// destroys it; Show during the fade brings it back instead.
/// </summary>
public class WaitIndicator : MonoBehaviour
{
	[Header("Settings")]
	public float fadeTime = 0.2f;
	public float backgroundAlpha = 0.5f;
	// Degrees per second
	public float spinSpeed = 360f;

	[Header("Linked Objects")]
	public SpriteRenderer bgRenderer;
	public Transform spinner;

	private GameObject _owner;

	/// <summary>
	/// The owner gets OnWaitIndicatorInvisible once the indicator has hidden.
	/// </summary>
	public void Init(GameObject owner)
	{
		_owner = owner;

		bgRenderer.color = new Color(0f, 0f, 0f, 0f);
	}

	public void Show()
	{
		gameObject.SetActive(true);

		// A hide still fading is dropped, so it does not report or destroy.
		HOTween.Kill(bgRenderer);
		HOTween.To(bgRenderer, fadeTime, new TweenParms().Prop("color", new Color(0f, 0f, 0f, backgroundAlpha)));
	}

	public void Hide()
	{
		HOTween.Kill(bgRenderer);
		HOTween.To(bgRenderer, fadeTime, new TweenParms().Prop("color", new Color(0f, 0f, 0f, 0f)).OnComplete(OnHideComplete));
	}

	private void OnHideComplete()
	{
		_owner.SendMessage("OnWaitIndicatorInvisible");
		Destroy(gameObject);
	}

	private void Update()
	{
		spinner.Rotate(0f, 0f, -spinSpeed * Time.unscaledDeltaTime);
	}
}
