using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The game's touch button. A touch that starts on the button's object presses it (it shrinks a
/// little) and a touch that ends on it again releases it with an up event. The events are sent as
/// On_ButtonDown / On_ButtonUp with the button as argument, up the hierarchy from the button;
/// with useBroadcast they go to receiverGameObject instead, and with useSpecificalMethod under
/// downMethodName / upMethodName (an empty name sends nothing). An inactive or disabled button
/// takes no touches.
/// </summary>
public class Button : MonoBehaviour
{
	private const string defaultDownMethodName = "On_ButtonDown";
	private const string defaultUpMethodName = "On_ButtonUp";

	#region Inspector Variables

	[Header("Settings")]
	public string buttonName;
	public float pushScale = 0.9f;

	[Header("Receiver")]
	public bool useBroadcast;
	public GameObject receiverGameObject;
	public bool useSpecificalMethod;
	public string downMethodName;
	public string upMethodName;

	#endregion

	#region Variables

	private bool _isActive = true;
	private bool _isDisabled;
	private bool _isPressed;
	private bool _isAttractionAnimationEnabled;

	/// <summary>
	/// The scale the push and attraction animations start from and return to.
	/// </summary>
	private Vector3 _defaultScale = Vector3.one;

	#endregion

	#region Properties

	/// <summary>
	/// Off while the screen around the button does not take input (transitions, videos...).
	/// </summary>
	public bool isActive
	{
		get { return _isActive; }
		set { SetActive(value); }
	}

	/// <summary>
	/// Off for a button that stands for a state already chosen, such as the selected tab.
	/// </summary>
	public bool isDisabled
	{
		get { return _isDisabled; }
		set
		{
			_isDisabled = value;
			if (value)
			{
				Release();
			}
		}
	}

	/// <summary>
	/// World size of the button's touch area.
	/// </summary>
	public virtual Vector3 size
	{
		get
		{
			Vector2 colliderSize = GetComponent<BoxCollider2D>().size;
			Vector3 scale = transform.lossyScale;
			return new Vector3(colliderSize.x * scale.x, colliderSize.y * scale.y, 0f);
		}
	}

	#endregion

	#region Init

	protected virtual void Awake()
	{
		_defaultScale = transform.localScale;
	}

	/// <summary>
	/// Sets the button's scale, which the push animation then returns to.
	/// </summary>
	public void SetScale(float scale)
	{
		_defaultScale = new Vector3(scale, scale, 1f);
		transform.localScale = _defaultScale;
	}

	#endregion

	#region State

	public void SetActive(bool active)
	{
		_isActive = active;
		if (!active)
		{
			Release();
		}
	}

	/// <summary>
	/// Lets go of a press without an up event.
	/// </summary>
	public void Release()
	{
		if (!_isPressed)
		{
			return;
		}

		_isPressed = false;
		PlayReleaseAnimation();
	}

	/// <summary>
	/// The attraction animation makes the button pulse gently to draw the eye, until it is turned
	/// off.
	/// </summary>
	public virtual void SetAttractionAnimation(bool enabled)
	{
		if (_isAttractionAnimationEnabled == enabled)
		{
			return;
		}
		_isAttractionAnimationEnabled = enabled;

		if (enabled)
		{
			Vector3 pulseScale = new Vector3(_defaultScale.x * 1.05f, _defaultScale.y * 1.05f, _defaultScale.z);
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", pulseScale).Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.Yoyo));
		}
		else
		{
			HOTween.Kill(transform);
			transform.localScale = _defaultScale;
		}
	}

	#endregion

	#region Animations

	private void PlayPushAnimation()
	{
		Vector3 scale = new Vector3(_defaultScale.x * pushScale, _defaultScale.y * pushScale, _defaultScale.z);
		HOTween.To(transform, 0.1f, new TweenParms().Prop("localScale", scale).Ease(EaseType.EaseOutSine));
	}

	private void PlayReleaseAnimation()
	{
		HOTween.To(transform, 0.25f, new TweenParms().Prop("localScale", _defaultScale).Ease(EaseType.EaseOutBack));
	}

	#endregion

	#region Touches

	private void On_TouchStart(Gesture gesture)
	{
		if (!_isActive || _isDisabled || _isPressed)
		{
			return;
		}

		if (gesture.GetCurrentPickedObject() != gameObject)
		{
			return;
		}

		_isPressed = true;
		PlayPushAnimation();

		SendButtonMessage(defaultDownMethodName, downMethodName);
	}

	/// <summary>
	/// The up event is sent only when the touch ends on the button; a touch that slid off just lets
	/// it go.
	/// </summary>
	private void On_TouchUp(Gesture gesture)
	{
		if (!_isPressed)
		{
			return;
		}

		_isPressed = false;
		PlayReleaseAnimation();

		if (gesture.GetCurrentPickedObject() == gameObject)
		{
			SendButtonMessage(defaultUpMethodName, upMethodName);
		}
	}

	private void SendButtonMessage(string defaultMethodName, string specificMethodName)
	{
		string methodName = useSpecificalMethod ? specificMethodName : defaultMethodName;
		if (string.IsNullOrEmpty(methodName))
		{
			return;
		}

		if (useBroadcast)
		{
			receiverGameObject.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			SendMessageUpwards(methodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	#endregion

	#region Events

	protected virtual void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	protected virtual void OnDisable()
	{
		UnsubscribeEvents();
		Release();
	}

	protected virtual void OnDestroy()
	{
		UnsubscribeEvents();
	}

	private void UnsubscribeEvents()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	#endregion
}
