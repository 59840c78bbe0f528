/*
 * Runs one pooled bonus pickup from spawn to removal. The controller calls Init once, then Reset
 * on each reuse, then either Fall (a kinematic drift moved by hand each frame) or Throw (a physics
 * impulse with random spin). Update moves or spins the bonus until a touch selects it or its
 * tracked point drops below the screen, which reports a miss. Selection plays a tween chain that
 * ends in Discard, which deactivates the object so the controller can reuse it. Touch and
 * game-reset events are subscribed only while the object is enabled, and the tutorial and reminder
 * flags change its motion and callbacks.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Ixtefen;


public class Bonus : MonoBehaviour
{
	[Header("Settings")]
	public BonusType type = BonusType.None;
	
	[Header("Rotation Animation")]
	public bool rotationAnimSwapXY = false;
	
	[Header("Linked Objects")]
	public Transform model;
	public RingAnimation ringAnimation;
	public ParticleSystem ps;
	
	// =============================================
	// Non Serialized Fields
	// =============================================

	[NonSerialized]
	public bool isActive = true;
	
	/// <summary>
	/// HOTween tweens this field by the name "rotationAnim", so renaming it breaks the coin select
	/// animation.
	/// </summary>
	[NonSerialized]
	public float rotationAnim = 0f;
	
	// =============================================
	
	public bool isBonusTouchTutorialEnabled
	{
		get { return _isBonusTouchTutorialEnabled; }
	}

	void Awake()
	{
		modelRenderer = model.GetComponent<Renderer>();
		rigidbody = GetComponent<Rigidbody>();
		collider = GetComponent<Collider>();
		startRotation = model.localEulerAngles;
	}

	/// <summary>
	/// Called once by BonusController right after instantiation; misses, catches and the coin
	/// flight all need these references.
	/// </summary>
	public void Init(GameController gameController, BonusController bonusControler)
	{
		_gameController = gameController;
		_bonusController = bonusControler;
	}
	
	void Update()
    {
		float dt = Time.deltaTime;
		
		if(!isSelected)
		{
			if(_isFalling) // Falling from top easy
			{
				// The body is kinematic while falling, so the position is integrated here from the
				// fall velocity plus the shared formation velocity.
				position += (_gameController.formationVelocity + _velocity) * dt; 
				transform.position = position;
				
				animationTime += dt;
				// Sways the model ±25 degrees about Y; Reset seeds animationTime randomly so
				// pooled coins sway out of phase.
				model.localRotation = Quaternion.Euler(0f, Mathf.Sin(animationTime * 2f) * 25f, 0f);
			}
			else
			{
				if(!_isBonusTouchTutorialEnabled) // Thrown by some shape
				{
					// For Bonus Touch Reminder
					if(_isBonusTouchReminderEnabled)
					{
						var velocity = rigidbody.velocity;
						if(velocity.y < -3f)
						{
							// Eases x toward ±0.4 (keeping its sign) by a twentieth per frame,
							// caps the fall at 3 units per second and eases z toward zero by a
							// fifth. For x = 2 this gives 2 + (0.4 - 2) / 20 = 1.92.
							velocity.x += ((velocity.x > 0f ? 1f : -1f) * 0.4f - velocity.x) / 20f;
							velocity.y = -3f;
							velocity.z += (0f - velocity.z) / 5f;
							
							rigidbody.velocity = velocity;							
						}
						
						model.Rotate(rotationSpeed * dt * 0.3f);
						
						if(reminderHand != null)
						{
							float angleZ = (transform.position.x > 0f) ? -35f : 35f;
							reminderHand.localRotation = Quaternion.Euler(0f, 0f, angleZ);
						}
					}
					else
					{
						model.Rotate(rotationSpeed * dt);
					}
					
					// The miss point sits one model height above the body, so the bonus must sink
					// that far below the screen bottom before it counts as missed.
					position = transform.position;
					position.y += modelRenderer.bounds.size.y;
				}
				else // For Bonus Touch Tutorial
				{
					if(!_isBonusTouchTutorialStarted)
					{
						// Fires only once per spawn; Reset clears the flag for the next one.
						if(transform.position.y < 3f)
						{
							_isBonusTouchTutorialStarted = true;
							
							if(_onBonusReadyForTutorial != null)
							{
								_onBonusReadyForTutorial(this);
							}
						}
					}
				}
			}
			
			// Missed
			if(cam.WorldToScreenPoint(position).y < 0f)
			{
				Missed();
			}
		}
	}

	/// <summary>
	/// The reminder halves the fall speed, so RemindBonusTouch must run before Fall. The body is
	/// made kinematic so gravity does not act on top of the movement in Update.
	/// </summary>
	public void Fall(Vector3 aPosition, float speed)
	{
		_isFalling = true;
		
		_velocity.y = -speed;
		
		if(_isBonusTouchReminderEnabled)
		{
			_velocity.y *= 0.5f;
		}
		
		rigidbody.isKinematic = true;
		transform.position = position = aPosition;
		
		if(ps != null)
		    ps.Play();
	}
	
	/// <summary>
	/// Pops the scale up from 0.3 over half a second and picks random spin rates, giving Y and Z a
	/// random sign.
	/// </summary>
	public void Throw(Vector3 position, Vector3 force)
	{
		_isFalling = false;
		
		transform.position = this.position = position;
		rigidbody.isKinematic = false;
		rigidbody.AddForce(force, ForceMode.Impulse);
		
		HOTween.From(transform, 0.5f, new TweenParms().IntId(iSlash.Config.tweenIdGame).Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f)).UpdateType(UpdateType.Update));
		
		rotationSpeed.x = UnityEngine.Random.Range(minRotationSpeed.x, maxRotationSpeed.x);
		rotationSpeed.y = UnityEngine.Random.Range(minRotationSpeed.y, maxRotationSpeed.y) * (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);		
		rotationSpeed.z = UnityEngine.Random.Range(minRotationSpeed.z, maxRotationSpeed.z) * (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
		
		if(rotationAnimSwapXY)
		{
			float src = rotationSpeed.x;
			rotationSpeed.x = rotationSpeed.y;
			rotationSpeed.y = src;
		}
		
		if(!_isBonusTouchTutorialEnabled)
		{
			// Offsets the rest pose by the negated spin rates; tutorial bonuses keep the rest pose
			// and do not spin.
			model.localEulerAngles = startRotation - rotationSpeed;
		}
	}
			
	/// <summary>
	/// Update then skips spinning this bonus and calls onBonusReady once, when it first drops below
	/// y = 3.
	/// </summary>
	public void BonusTouchTutorialEnabled(OnBonusReadyForTutorialAction onBonusReady)
	{
		_isBonusTouchTutorialEnabled = true;
		_onBonusReadyForTutorial = onBonusReady;
	}
	
	public void RemindBonusTouch()
	{
		_isBonusTouchReminderEnabled = true;
		
		reminderHand = Instantiate(AssetManager.Instance.GetGameObject("Bonus Reminder Hand")).transform;
		reminderHand.parent = transform;
		reminderHand.localPosition = Vector3.zero;
		reminderHand.localScale = Vector3.one;
		
		var animator = reminderHand.GetComponent<Animator>();
		animator.SetTrigger("Start");
	}
	
	void HideRemindBonusTouch()
	{
		if(reminderHand != null)
		{
			Destroy(reminderHand.gameObject);
			reminderHand = null;		
		}
	}
	
	/// <summary>
	/// Coins spin to 750 degrees, grow to 2x and settle at 1.3x, then fly to the HUD. Other types
	/// flash to 1.3x and shrink to zero in 0.08 seconds, and the end of that sequence calls
	/// Discard.
	/// </summary>
	void ShowSelectAnim()
	{
		if(type == BonusType.Coin)
		{
			// Rotate
			HOTween.To(this, 0.4f, new TweenParms().Prop("rotationAnim", 750f).Ease(EaseType.EaseOutExpo).OnUpdate(OnRotationUpdate).OnComplete(OnCoinSelectRotateAnimFinish));
			
			// Scale
			HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(2f, 2f, 2f)).Ease(EaseType.EaseOutSine));
			HOTween.To(transform, 0.25f, new TweenParms().Delay(0.3f).Prop("localScale", new Vector3(1.3f, 1.3f, 1.3f)).Ease(EaseType.EaseOutSine));
			
		}
		else
		{
			var tweenScaleUP = HOTween.To(transform, 0.04f, new TweenParms().Prop("localScale", transform.localScale * 1.3f));
			var tweenScaleDown = HOTween.To(transform, 0.04f, new TweenParms().Prop("localScale", Vector3.zero));
			
			var sequenceScale = new Sequence(new SequenceParms().IntId(iSlash.Config.tweenIdGame).OnComplete(Discard).UpdateType(UpdateType.Update));
			sequenceScale.Append(tweenScaleUP);
			sequenceScale.Append(tweenScaleDown);
			sequenceScale.Play();
		}

		var selectEffect = Instantiate(AssetManager.Instance.GetGameObject("Bonus Select Animation"));
		selectEffect.transform.position = transform.position;

		HapticFeedback.Impact();
	}
	
	/// <summary>
	/// Maps the HUD coin icon from the orthographic camera to the perspective camera through screen
	/// space, then flies the coin there. The duration is 0.05 seconds per world unit, so a coin 10
	/// units away takes 0.5 seconds.
	/// </summary>
	void OnCoinSelectRotateAnimFinish()
	{
		// Coin Animation
		var position = GameController.cameraPerspective.ScreenToWorldPoint(GameController.cameraOrthographic.WorldToScreenPoint(_gameController.gameHud.coinHud.iconPosition));
		position.z = position.z + 0.1f;
		
		float speed = Vector3.Distance(position, this.position) * 0.05f;
	
		HOTween.To(transform, speed, new TweenParms().Prop("position", position).Ease(EaseType.EaseInSine));
		HOTween.To(transform, speed, new TweenParms().Prop("localScale", new Vector3(0.55f, 0.55f, 0.55f)).Ease(EaseType.EaseInSine));
		
		HOTween.To(this, speed , new TweenParms().Prop("rotationAnim", 720f).Ease(EaseType.EaseInSine).OnUpdate(OnRotationUpdate).OnComplete(OnCoinSelectAnimFinish));
	}
		
	void OnRotationUpdate()
	{
		model.localRotation = Quaternion.Euler(0f, rotationAnim, 0f);
	}
	
	void OnCoinSelectAnimFinish()
	{	
		Discard();
		_gameController.OnCoinBonusCaughtAnimDidFinish();
	}
	
	void Missed()
	{
		_bonusController.OnBonusMissed(this);
		Discard();
	}

	/// <summary>
	/// GetBonus reuses only inactive objects, and deactivating also runs OnDisable, which drops the
	/// touch and reset subscriptions.
	/// </summary>
	void Discard()
	{
		if(rigidbody.isKinematic == false)
		{
			rigidbody.velocity = Vector3.zero;
		}

		gameObject.SetActive(false);

		if(ps != null)
			ps.Stop();
		
		HideRemindBonusTouch();
	}
	
	public void DisableRingAnimation()
	{
		ringAnimation.Disable();
	}

	/// <summary>
	/// Run by GetBonus after reactivation to clear selection, tutorial and reminder state and to
	/// undo tween scale and rotation; Fall or Throw sets the motion mode afterwards.
	/// </summary>
	public void Reset()
	{
		isActive = true;
		
		isSelected = false;

		rotationAnim = 0f;
		
		animationTime = UnityEngine.Random.Range(0f, 180f);
		
		_isBonusTouchTutorialEnabled = false;
		_isBonusTouchTutorialStarted = false;
		_isBonusTouchReminderEnabled = false;
		
		collider.enabled = true;
		rigidbody.isKinematic = false;
		rigidbody.velocity = Vector3.zero;
		
		transform.localScale = Vector3.one;
		model.localEulerAngles = startRotation;
	}

	/// <summary>
	/// EasyTouch raises this for every touch, so only a touch that picks this object counts. The
	/// collider is disabled and the body frozen first, so the touch raycast cannot pick the bonus
	/// again.
	/// </summary>
	void On_TouchStart(Gesture gesture)
	{
		if(isActive && !isSelected && gesture.GetCurrentPickedObject() == gameObject)
		{
			isSelected = true;
			
			collider.enabled = false;
			rigidbody.velocity = Vector3.zero;
			rigidbody.isKinematic = true;

			ShowSelectAnim();
			_bonusController.OnBonusCaught(this);
			_gameController.OnBonusTouched();
			
			HideRemindBonusTouch();
		}
	}
	
	/// <summary>
	/// Enum.Parse is case-sensitive and throws on null, empty or unknown names, which yield None; a
	/// numeric string parses to that value even if no member has it.
	/// </summary>
	public static BonusType GetType(string type)
	{
		BonusType _type = BonusType.None;
		try
		{	
			_type = (BonusType)Enum.Parse(typeof(BonusType), type);
		}
		catch(Exception)
		{
		}

		return _type;
	}

	// =====================================================
	// Event Subscribe/Unsubscribe
	// =====================================================
	
	void OnEnable()
	{
		SubscribeEvent();
	}

	void OnDisable()
	{
		UnsubscribeEvent();
	}

	void OnDestroy()
	{
		UnsubscribeEvent();
	}

	/// <summary>
	/// Because OnDisable removes these handlers, inactive pooled bonuses receive neither touches
	/// nor game resets.
	/// </summary>
	protected virtual void SubscribeEvent()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EventManager.OnGameReset += Discard;
	}

	protected virtual void UnsubscribeEvent()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EventManager.OnGameReset -= Discard;
	}
	
	public delegate void OnBonusReadyForTutorialAction(Bonus bonus);

	// =============================================
	// Private Fiels
	// =============================================

	private GameController _gameController;
	private BonusController _bonusController;
	
	private Camera cam = GameController.cameraPerspective;

	private Renderer modelRenderer;
	private new Rigidbody rigidbody;
	private new Collider collider;

	private bool _isFalling;

	private Vector3 _velocity = Vector3.zero;
	private Vector3 rotationSpeed = Vector3.zero;
	private Vector3 position;
	
	public Vector3 minRotationSpeed = new Vector3(-25f, 20f, 20f);
	public Vector3 maxRotationSpeed = new Vector3(-60f, 50f, 50f);

	private Vector3 startRotation;

	private bool isSelected;
	
	private bool _isBonusTouchTutorialEnabled;
	private bool _isBonusTouchTutorialStarted;
	private bool _isBonusTouchReminderEnabled;
	
	private OnBonusReadyForTutorialAction _onBonusReadyForTutorial;
	
	private Transform reminderHand;

	private float animationTime;
}
