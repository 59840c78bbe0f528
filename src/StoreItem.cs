/*
 * Base store tile: holds an id, a click callback, a title, a thumbnail, a glow and a button, and
 * On_ButtonUp passes the tile itself to the callback. _isButtonEnabled is set by SetButtonEnabled,
 * which also drives the button directly. _isButtonActive is set by SetButtonActive, which moves
 * the button only while it is enabled. Press feedback uses HOTween sequences that scale the tile
 * and fade the glow.
 */
using Holoville.HOTween;
using TMPro;
using UnityEngine;

public class StoreItem : MonoBehaviour
{
	public delegate void OnButtonAction(StoreItem item);

	protected string _id;

	private OnButtonAction _onButtonClick;
	protected bool _isButtonEnabled = true;
	protected bool _isButtonActive = true;

	/// <summary>
	/// Captured in Start, which runs after the owner has set the content scale right after
	/// instantiation, so push animations return to that scale.
	/// </summary>
	private Vector3 _defaultLocalScale = Vector3.one;

	[Header("Linked Objects")]
	public TextMeshPro titleLabel;
	public SpriteRenderer thumbnailRenderer;
	public StandardButton button;
	public SpriteRenderer bgGlowRenderer;
	public SpriteRenderer bgRenderer;

	[Header("Sounds")]
	public AudioClip purchaseSound;

	public string id
	{
		get { return (_id); }
	}

	public bool isButtonEnabled
	{
		get {return (_isButtonEnabled); }
	}

	public bool isButtonActive
	{
		get {return (_isButtonActive); }
	}

	protected virtual void Init(string id, string title, Sprite thumbnail, OnButtonAction onButtonClick)
	{
		_id = id;
		_onButtonClick = onButtonClick;

		titleLabel.text = title;
		thumbnailRenderer.sprite = thumbnail;
		// The glow starts hidden; PlayGlowAnimation shows it, and it hides again when the fade
		// ends.
		bgGlowRenderer.gameObject.SetActive(false);
	}

	private void Start()
	{
		_defaultLocalScale = transform.localScale;
	}

	/// <summary>
	/// The glow fades in over 0.15 s and out over 2 s, then hides. A firm push runs alongside.
	/// </summary>
	protected void PlayGlowAnimation()
	{
		bgGlowRenderer.gameObject.SetActive(true);
		bgGlowRenderer.color = new Color(1f, 1f, 1f, 0f);
		Tweener tweener1 = HOTween.To(bgGlowRenderer, 0.15f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 1f)));
		Tweener tweener2 = HOTween.To(bgGlowRenderer, 2f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).OnComplete(OnGlowAnimationComplete));
		Sequence animation = new Sequence();
		animation.Append(tweener1);
		animation.Append(tweener2);
		animation.Play();

		// Push back
		PlayPushAnimation(true);
	}

	private void OnGlowAnimationComplete()
	{
		bgGlowRenderer.gameObject.SetActive(false);
	}

	protected void PlayPushAnimation(bool firmly)
	{
		// A firm push shrinks to 0.9 of the default scale, otherwise to 0.95. For a default of
		// 0.8, a firm push gives 0.72. The shrink takes 0.15 s with ease-in; the return takes 0.35
		// s with an EaseOutBack overshoot of 2.
		Vector3 pushScale = (firmly) ? (new Vector3(0.9f, 0.9f, 1f)) : (new Vector3(0.95f, 0.95f, 1f));
		pushScale.x *= _defaultLocalScale.x;
		pushScale.y *= _defaultLocalScale.y;
		pushScale.z *= _defaultLocalScale.z;

		Tweener tweener1 = HOTween.To(transform, 0.15f, new TweenParms().Prop("localScale", pushScale).Ease(EaseType.EaseInSine));
		Tweener tweener2 = HOTween.To(transform, 0.35f, new TweenParms().Prop("localScale", _defaultLocalScale).Ease(EaseType.EaseOutBack, 2f));

		Sequence animation = new Sequence();
		animation.Append(tweener1);
		animation.Append(tweener2);
		animation.Play();
	}

	protected void PlayPurchaseSound()
	{
		if (purchaseSound != null)
		{
			SoundManager.Instance.Play(purchaseSound);
		}
	}

	protected virtual void On_ButtonUp(Button button)
	{
		if (_onButtonClick != null)
		{
			_onButtonClick(this);
		}
	}

	public virtual void ReleaseButton ()
	{
		button.Release();
	}

	protected virtual void SetButtonEnabled(bool isEnabled)
	{
		_isButtonEnabled = isEnabled;
		button.isActive = isEnabled;
	}

	/// <summary>
	/// The requested state is remembered even while the button is disabled. The button itself
	/// follows only when enabled.
	/// </summary>
	public virtual void SetButtonActive(bool isActive)
	{
		_isButtonActive = isActive;

		if (_isButtonEnabled)
		{
			button.isActive = isActive;
		}
	}
}
