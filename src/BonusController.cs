/*
 * Spawns and recycles bonuses and tracks how often the player misses them. UpdateWithDelta, driven
 * from outside, counts down two random timers. When the falling-coin timer expires it drops a
 * coin. The shape timer only gates ThrowShapeBonus, which picks a weighted bonus type allowed by
 * the slice area and throws it after a delay in a coroutine. Instances come from a pool of
 * inactive Bonus objects. Bonus reports catches and misses back here. The miss counters are
 * persisted to user data and decide when to attach touch reminders and when to start or reset the
 * touch tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixtefen;


public class BonusController : MonoBehaviour
{
	[Header("Settings")]
	public int bonusMissCountForTouchReminder = 7;
	public int bonusMissCountForResetTouchTutorial = 21;
	public int coinMissCountForTouchReminder = 7;

	[Space(10f)]	
	public float bonusGenerateDelay = 1f;
	public float bonusGenerateZ = -0.5f;
	public Vector3 bonusGenerateForceMin = new Vector3(25f, 300f, -5f);
	public Vector3 bonusGenerateForceMax = new Vector3(50f, 350f, -20f);	
		
	[Space(10f)]
	public float minSecToGenerateFallingBonus = 20;
	public float maxSecToGenerateFallingBonus = 30;
	public float fallingBonusSpeed = 2.5f;
	
	[Space(5f)]
	public float minSecToGenerateShapeBonus = 20;
	public float maxSecToGenerateShapeBonus = 30;
	
	private float _minShapePercentageForShapeBonus = 2;
	public float minShapePercentageForShapeBonus
	{
		get { return _minShapePercentageForShapeBonus; }
		// BonusSettings is a struct, so each list element is copied, changed and written back;
		// changing only the copy would leave the list untouched.
		set
		{
			_minShapePercentageForShapeBonus = value;
			for(int i = 0; i < bonusSettings.Count; ++i)
			{
				var bonusSetting = bonusSettings[i];
				bonusSetting.minSliceArea = value;
				bonusSettings[i] = bonusSetting;
			}
		}
	}
		
	[Header("Linked Objects")]
	public GameController gameController;
	public PowerUpController powerUpController;
	public TutorialManager tutorialManager;
	
	private DataManager dataManager;
	
	private List<Bonus> bonuses = new List<Bonus>(5);
	private List<BonusSettings> bonusSettings = new List<BonusSettings>();
	private List<BonusSettings> tmpBonuses = new List<BonusSettings>(5);
	
	private Transform bonusContainer;

	private float fallingBonusGenerateTime;
	private float shapeBonusGenerateTime;
	
	private bool interactionEnable;

	
	private bool isBonusTouchTutorialEnabled;
	
	void Awake()
	{
		dataManager = DataManager.Instance;
	}
	
	void Start()
	{
		bonusContainer = new GameObject("- Bonuses").transform;
	
		// Only a Buddha bonus with weight 10 is registered, so shape throws can only pick it.
		AddShapeBonus(BonusType.Buddha, _minShapePercentageForShapeBonus, 10);
		
		shapeBonusGenerateTime = GetShapeBonusGenerateTime();
		fallingBonusGenerateTime = GetFallingBonusGenerateTime();

		SetBonusMissCount(dataManager.userData.bonusMissCountForReminder);
		SetCoinMissCount(dataManager.userData.coinMissCountForReminder);
	}

	public void UpdateWithDelta(float delta)
	{
		shapeBonusGenerateTime -= delta;
		fallingBonusGenerateTime -= delta;

		if(fallingBonusGenerateTime < 0f)
		{
			fallingBonusGenerateTime = GetFallingBonusGenerateTime();

			var bonus = GetBonus(BonusType.Coin);
			if(bonus != null)
			{
				// The x of this converted point, less 0.5, caps the random horizontal offset, and
				// its y plus 0.2 gives the spawn height.
				var cameraPos = GameController.cameraPerspective.ScreenToWorldPoint(new Vector3(0f, 0f, -10f));
				
				if(CanStartCoinReminder())
				{
					bonus.RemindBonusTouch();					
				}
				
				bonus.Fall(new Vector3(UnityEngine.Random.Range(0f, cameraPos.x - 0.5f) * Utils.PlusOrMinus(), cameraPos.y + 0.2f, 0f), fallingBonusSpeed);
				EventManager.BonusGenerated(bonus);
			}
		}
	}

	/// <summary>
	/// Pre-creates one inactive instance for the pool. When no prefab exists, the type gets no
	/// settings entry and is never chosen for a shape throw.
	/// </summary>
	void AddShapeBonus(BonusType type, float minSliceArea, int randomWeight)
	{
		var bonus = CreateBonus(type);
		if(bonus == null)
		{
			return;
		}

		bonus.gameObject.SetActive(false);
	
		bonuses.Add(bonus);
		bonusSettings.Add(new BonusSettings(type, minSliceArea, randomWeight));
	}
	
	public void ThrowShapeBonus(float sliceArea, float shapeOrginalArea, Vector3 point1, Vector3 point2, Vector3 shapeForce)
	{
		// The cooldown timer must have run out; slices before then spawn nothing.
		if(bonusSettings == null || bonusSettings.Count == 0 || shapeBonusGenerateTime > 0f)
		{
			return;
		}

		for(int i = 0; i < bonusSettings.Count; ++i)
		{
			var bonusSetting = bonusSettings[i];

			if(bonusSetting.minSliceArea <= sliceArea)
			{
				tmpBonuses.Add(bonusSetting);
			}
		}

		if(tmpBonuses.Count > 0)
		{
			var bonusType = GetRandomShapeBonus(tmpBonuses).type;
			tmpBonuses.Clear();
			
			if(bonusType != BonusType.None)
			{
				shapeForce.Normalize();
				
				var position = new Vector3((point1.x + point2.x) * 0.5f, (point1.y + point2.y) * 0.5f, bonusGenerateZ);
				
				var orthoHeight = Device.orthoScreenHeight / Device.contentScale;
				// p is the spawn height as a fraction from the top of the screen, 0 at the top
				// edge and 1 at the bottom, so lower spawns get more upward force. With the
				// defaults the centre (p = 0.5) gives 300 + 50 × 0.5 = 325.
				var p = 1f - (orthoHeight * 0.5f + position.y) / orthoHeight;
				var yForce = (bonusGenerateForceMax.y - bonusGenerateForceMin.y) * p + bonusGenerateForceMin.y;
				
				var force = new Vector3(shapeForce.x * UnityEngine.Random.Range(bonusGenerateForceMin.x, bonusGenerateForceMax.x), yForce, UnityEngine.Random.Range(bonusGenerateForceMin.z, bonusGenerateForceMax.z));
				
				// Started by name so that StopJustGeneratedBonuses can cancel pending throws with
				// StopCoroutine using the same name.
				StartCoroutine("ThrowShapeBonusWithData", new BonusThrowData(bonusType, position, force, bonusGenerateDelay));
				// The cooldown restarts as the throw is queued too, so slices during the delay queue no other.
				shapeBonusGenerateTime = GetShapeBonusGenerateTime();
			}
		}		
	}
	
	/// <summary>
	/// Roulette pick: with weights 10 and 30, an index in 0..39 selects the first entry for 0 to 9
	/// and the second for 10 to 39. A total weight of zero returns a None entry.
	/// </summary>
	BonusSettings GetRandomShapeBonus(List<BonusSettings> bonuses)
	{
		int totalWeight = 0;

		foreach(var bonus in bonuses)
		{
			totalWeight += bonus.weight;
		}

		if(totalWeight > 0)
		{
			int index = UnityEngine.Random.Range(0, totalWeight);
			int currWeight = 0;
			foreach(var bonus in bonuses)
			{
				currWeight += bonus.weight;

				if(index < currWeight)
				{
					return bonus;
				}
			}
		}

		return new BonusSettings(BonusType.None, 0, 0);
	}
	
	IEnumerator ThrowShapeBonusWithData(BonusThrowData data)
	{
		if(data.delay > 0f)
		{
			yield return new WaitForSeconds(data.delay);
		}

		var force = data.force;

		// Checked after the delay, so the tutorial state reflects the moment of the throw; the
		// tutorial bonus is thrown with three quarters of the force.
		bool willTutorialStart = CanStartBonusTouchTutorial();
		if(willTutorialStart)
		{
			StartBonusTouchTutorial();
			force *= 0.75f;
		}
		
		var bonusType = data.type;
		var bonus = GetBonus(bonusType);
		// Follows the current interaction state; a tutorial bonus becomes touchable once its ready
		// callback runs.
		bonus.isActive = interactionEnable;
		
		if(willTutorialStart)
		{
			bonus.BonusTouchTutorialEnabled(OnBonusReadyForTouchTutorial);
		}
		else
		{
			if(CanStartBonusReminder())
			{
				bonus.RemindBonusTouch();
			}
		}
		
		bonus.Throw(data.position, force);
		// The cooldown starts again from the throw itself.
		shapeBonusGenerateTime = GetShapeBonusGenerateTime();
        EventManager.BonusGenerated(bonus);
	}

	public void StopJustGeneratedBonuses()
	{
		StopCoroutine("ThrowShapeBonusWithData");
	}
	
	float GetShapeBonusGenerateTime()
	{
		return UnityEngine.Random.Range(minSecToGenerateShapeBonus, maxSecToGenerateShapeBonus);
	}

	float GetFallingBonusGenerateTime()
	{
		return UnityEngine.Random.Range(minSecToGenerateFallingBonus, maxSecToGenerateFallingBonus);
	}
	
	Bonus CreateBonus(BonusType type)
	{
		var prefab = AssetManager.Instance.GetBonusPrefab(type);
		if(prefab == null)
		{
			return null;
		}

		var bonusGO = Instantiate(prefab);
		bonusGO.transform.parent = bonusContainer;
		bonusGO.name = "Bonus - " + type;
		var bonus = bonusGO.GetComponent<Bonus>();
		bonus.Init(gameController, this);

		return bonus;
	}

	/// <summary>
	/// Reactivates the bonus before Reset so that OnEnable resubscribes it; when no bonus of the
	/// type is free, a new one is created and added to the pool.
	/// </summary>
	Bonus GetBonus(BonusType type)
	{
		foreach(var bonus in bonuses)
		{
			var gameObject = bonus.gameObject;
			if(gameObject.activeSelf == false && bonus.type == type)
			{
				gameObject.SetActive(true);
				bonus.Reset();
				return bonus;
			}
		}

		var newBonus = CreateBonus(type);
		bonuses.Add(newBonus);
		return newBonus;
	}

	// ==============================================
	// Public Methods
	// ==============================================
	
	public void SetInteractionEnabled(bool enabled)
	{
		if(interactionEnable == enabled)
		{
			return;
		}

		interactionEnable = enabled;
		// Applies to every pooled bonus, active or not; shape bonuses thrown later pick up the
		// stored value.
		foreach(var bonus in bonuses)
		{
			bonus.isActive = enabled;
		}
	}

	// ==============================================
	// Events
	// ==============================================

	public void OnBonusCaught(Bonus bonus)
	{
		switch(bonus.type)
		{
		case BonusType.Coin:
			gameController.OnCoinBonusCaught();
			// A catch sets the coin counter to 1 rather than 0, since 0 would trigger a reminder
			// on the next coin; the next reminder comes after six more misses (count 7).
			SetCoinMissCount(1);
			break;
		case BonusType.Buddha:
			UseBuddhaBonus();
			SetBonusMissCount(0);
			break;
		case BonusType.Shield:
			UseShieldBonus();
			break;
		}
		
		EventManager.BonusCaught(bonus);
	}
	
	/// <summary>
	/// All non-coin types share one miss counter.
	/// </summary>
	public void OnBonusMissed(Bonus bonus)
	{
		if(bonus.type == BonusType.Coin)
		{
			SetCoinMissCount(_coinMissCount + 1);
		}
		else
		{
			SetBonusMissCount(_bonusMissCount + 1);
		}
	}
	
	void SetBonusMissCount(int count)
	{
		if(_bonusMissCount == count)
		{
			return;
		}
		
		_bonusMissCount = count;
		dataManager.userData.SetBonusMissCountForReminder(_bonusMissCount, false);
		
		// Each multiple of the reset count, such as misses 21 and 42 with the default, resets the
		// touch tutorial in user data.
		if(bonusMissCountForResetTouchTutorial > 0 && count > 0 && count % bonusMissCountForResetTouchTutorial == 0)
		{
			dataManager.userData.ResetTutorial(Tutorial.TUTORIAL_BONUS_TOUCH);
		}
	}
	
	void SetCoinMissCount(int count)
	{
		if(_coinMissCount == count)
		{
			return;
		}
		
		_coinMissCount = count;
		dataManager.userData.SetCoinMissCountForReminder(_coinMissCount, false);
	}
	
	/// <summary>
	/// -1 marks the counters as not yet loaded, so the first Set call, made from saved data in
	/// Start, never returns early.
	/// </summary>
	int _bonusMissCount = -1;
	int _coinMissCount = -1;
	
	void UseBuddhaBonus()
	{
		powerUpController.UseBuddhaPowerUp();
	}

	void UseShieldBonus()
	{
		powerUpController.AddShieldPowerUp(true, true);
	}

	bool CanStartCoinReminder()
	{
		// With the default of 7, a count of 0, or of 7, 14 and so on, attaches a reminder to the
		// next falling coin.
		return (_coinMissCount == 0 || (coinMissCountForTouchReminder > 0 && _coinMissCount % coinMissCountForTouchReminder == 0));
	}
	
	bool CanStartBonusTouchTutorial()
	{
		return !isBonusTouchTutorialEnabled && bonuses.Count > 0 && !tutorialManager.hasActiveTutorial && !dataManager.userData.IsTutorialCompleted(Tutorial.TUTORIAL_BONUS_TOUCH);
	}
	
	bool CanStartBonusReminder()
	{
		// Unlike the coin check, a count of 0 never triggers, so a Buddha catch (count 0) stops
		// reminders until seven more misses.
		return !isBonusTouchTutorialEnabled && bonuses.Count > 0 && _bonusMissCount > 0 && bonusMissCountForTouchReminder > 0 && _bonusMissCount % bonusMissCountForTouchReminder == 0;
	}
	
	void StartBonusTouchTutorial()
	{
		if(!tutorialManager.hasActiveTutorial)
		{
			tutorialManager.SetTutorial(Tutorial.TUTORIAL_BONUS_TOUCH);
			tutorialManager.StartTutorial();
					
			// Set only if the manager accepted the tutorial; it blocks further tutorial starts and
			// reminders until this tutorial completes or another one starts.
			isBonusTouchTutorialEnabled = true;
		}
	}
	
	void OnTutorialStart(string tutorialName)
	{
		if(tutorialName != Tutorial.TUTORIAL_BONUS_TOUCH)
		{
			isBonusTouchTutorialEnabled = false;
		}
	}
	
	void OnTutorialComplete(string tutorialName)
	{
		if(tutorialName == Tutorial.TUTORIAL_BONUS_TOUCH)
		{
			isBonusTouchTutorialEnabled = false;
		}
	}
	
	void OnBonusReadyForTouchTutorial(Bonus bonus)
	{
		// Makes the tutorial bonus touchable even while interaction is disabled.
		bonus.isActive = true;
		tutorialManager.StartBonusTutorail(bonus);
	}
	
	/// <summary>
	/// Restarts both countdowns with fresh random delays.
	/// </summary>
	void OnGameReset()
	{
		fallingBonusGenerateTime = GetFallingBonusGenerateTime();
		shapeBonusGenerateTime = GetShapeBonusGenerateTime();
	}
	
	// ======================================
	// Event Handling
	// ======================================
	
	void OnEnable()	
	{
		EventManager.OnTutorialStart += OnTutorialStart;
		EventManager.OnTutorialComplete += OnTutorialComplete;
		EventManager.OnGameReset += OnGameReset;		
	}
	
	void OnDisable()
	{
		UnregisterEvents();
	}
	
	void OnDestroy()
	{
		UnregisterEvents();
	}
	
	/// <summary>
	/// Called from both OnDisable and OnDestroy; removing a handler that is not subscribed has no
	/// effect.
	/// </summary>
	void UnregisterEvents()
	{	
		EventManager.OnTutorialStart -= OnTutorialStart;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
		EventManager.OnGameReset -= OnGameReset;
	}

	struct BonusSettings
	{
		public BonusType type;
		public float minSliceArea;
		public int weight;

		public BonusSettings(BonusType type, float minSliceArea, int weight)
		{
			this.type = type;
			this.minSliceArea = minSliceArea;
			this.weight = weight;
		}
	}

	/// <summary>
	/// Passed boxed through the single object argument of StartCoroutine.
	/// </summary>
	struct BonusThrowData
	{
		public BonusType type;
		public Vector3 position;
		public Vector3 force;
		public float delay;

		public BonusThrowData(BonusType type, Vector3 position, Vector3 force, float delay)
		{
			this.type = type;
			this.position = position;
			this.force = force;
			this.delay = delay;
		}
	}
}
