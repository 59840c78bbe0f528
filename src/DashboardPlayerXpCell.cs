using UnityEngine;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// The player's level and XP bar on the dashboard. SetPlayerXp with animation fills the bar to the
/// new value; when the level went up it first fills to the end, then shows the new level and
/// fills from empty.
/// </summary>
public class DashboardPlayerXpCell : MonoBehaviour
{
	public delegate void AnimationAction();

	[Header("Linked Objects")]
	public TextMeshPro levelLabel;
	public Transform xpBar;
	public SpriteRenderer iconRenderer;
	public SpriteRenderer glowRenderer;

	/// <summary>
	/// HOTween animates this by field name, so it stays public and keeps its name.
	/// </summary>
	[System.NonSerialized]
	public float _percentForAnim;

	private long _level;
	private float _percent;
	private AnimationAction _onComplete;

	/// <summary>
	/// World position of the XP icon, where the XP of the game-over screen flies to.
	/// </summary>
	public Vector3 iconPosition
	{
		get { return iconRenderer.transform.position; }
	}

	private void Start()
	{
		PlayerXpManager xpManager = PlayerXpManager.Instance;
		SetPlayerXp(xpManager.playerLevel, xpManager.xpPercentForNextLevel, false);
	}

	/// <summary>
	/// percent is the share of the level's XP earned, 0 to 1.
	/// </summary>
	public void SetPlayerXp(long level, float percent, bool withAnimation, AnimationAction onComplete = null)
	{
		_onComplete = onComplete;
		_percent = percent;

		if (!withAnimation)
		{
			_level = level;
			_percentForAnim = percent;
			UpdateCell();
			OnAnimationComplete();
			return;
		}

		if (level > _level)
		{
			_level = level;
			HOTween.To(this, 0.5f, new TweenParms().Prop("_percentForAnim", 1f).Ease(EaseType.EaseInSine).OnUpdate(UpdateBar).OnComplete(OnLevelBarFilled));
		}
		else
		{
			FillTo(percent);
		}
	}

	private void OnLevelBarFilled()
	{
		_percentForAnim = 0f;
		UpdateCell();
		FillTo(_percent);
	}

	private void FillTo(float percent)
	{
		HOTween.To(this, 0.5f, new TweenParms().Prop("_percentForAnim", percent).Ease(EaseType.EaseOutSine).OnUpdate(UpdateBar).OnComplete(OnAnimationComplete));
	}

	private void OnAnimationComplete()
	{
		if (_onComplete != null)
		{
			AnimationAction onComplete = _onComplete;
			_onComplete = null;
			onComplete();
		}
	}

	/// <summary>
	/// A short flash of the glow behind the icon.
	/// </summary>
	public void Glow()
	{
		glowRenderer.gameObject.SetActive(true);
		glowRenderer.color = new Color(1f, 1f, 1f, 0f);

		Sequence sequence = new Sequence(new SequenceParms().OnComplete(OnGlowComplete));
		sequence.Append(HOTween.To(glowRenderer, 0.15f, new TweenParms().Prop("color", Color.white)));
		sequence.Append(HOTween.To(glowRenderer, 0.5f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f))));
		sequence.Play();
	}

	private void OnGlowComplete()
	{
		glowRenderer.gameObject.SetActive(false);
	}

	private void UpdateCell()
	{
		levelLabel.text = _level.ToString();
		UpdateBar();
	}

	private void UpdateBar()
	{
		xpBar.localScale = new Vector3(Mathf.Clamp01(_percentForAnim), 1f, 1f);
	}
}
