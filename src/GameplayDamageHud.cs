/*
 * Builds a row of damage indicators, one per point of the damage total, and lights the first N of
 * them. Each indicator is instantiated from a prefab, parented under this transform and placed
 * further left than the previous one. If the theme is not ready at Init, the total is stored and
 * the row is built when the theme-ready event arrives. Later theme events only swap sprites on the
 * existing indicators. SetDamageCount switches each indicator on or off by its index.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class GameplayDamageHud : MonoBehaviour
{
	private int _totalDamageCount;

	[Header ("Linked Objects")]
	public GameObject damageIndicatorPrefab;

	[Header ("Settings")]
	public float spaceBetweenIndicatiors = 0.1f;

	public int indicatorCount {
		get {
			return _indicators.Count;
		}
	}

	/// <summary>
	/// Starts at -1 so the first SetDamageCount call is never skipped by the equality check.
	/// </summary>
	private int _damageCount = -1;

	private List<GameplayDamageHudIndicator> _indicators = new List<GameplayDamageHudIndicator>();

	public void Init(int totalDamageCount) {
		_totalDamageCount = totalDamageCount;

		if(ThemeManager.Instance.isCurrentThemeReady) {
			InitIndicators(totalDamageCount);
		}
	}

	private void InitIndicators(int totalDamageCount) {
		// A total below 2 creates no indicators, so a total of 0 or 1 leaves the row empty.
		if(totalDamageCount < 2) {
			return;
		}

		// Counting from the current number means a repeat call only adds what is missing; with 3
		// indicators and a total of 5, two are added.
		for(int i = indicatorCount; i < totalDamageCount; ++i) {
			AddIndicator(false);
		}
	}

	public void AddIndicator(bool withAnimation) {
		ThemeData data = ThemeManager.Instance.currentThemeData;

		GameObject newDamageIconObject = Instantiate(damageIndicatorPrefab);
		GameplayDamageHudIndicator damageIconScr = newDamageIconObject.GetComponent<GameplayDamageHudIndicator>();

		damageIconScr.Init(
			data.GameAsset("damage_off_sprite") as Sprite,
			data.GameAsset("damage_on_sprite") as Sprite);
		damageIconScr.transform.parent = this.transform;
		// The slot number is Count + 1 because the new indicator is not yet in the list, so it
		// gets the next 1-based position.
		damageIconScr.transform.localPosition = GetDamageIconPosition(_indicators.Count + 1, damageIconScr.size);

		if(withAnimation) {
			// Init animation
			HOTween.From(damageIconScr.transform, 0.35f, new TweenParms().
				Prop("localScale", new Vector3(0f, 0f, 0f)).
				Ease(EaseType.EaseOutBack)
			);
		}

		_indicators.Add(damageIconScr);
	}

	private void RemoveIndicator() {
		if(_indicators.Count == 0) {
			return;
		}

		// Only the last indicator is removed, and the list entry is dropped together with its
		// GameObject; an empty list does nothing.
		int lastIndex = _indicators.Count - 1;
		GameplayDamageHudIndicator item = _indicators[lastIndex];
		Destroy(item.gameObject);
		_indicators.RemoveAt(lastIndex);
	}

	public void SetDamageCount(int count, bool withAnimation) {
		if(_damageCount == count) {
			return;
		}

		_damageCount = count;

		for(int i = 0; i < _indicators.Count; ++i) {
			// The first count indicators are lit; with 4 indicators and count 2, indices 0 and 1
			// are on and 2 and 3 are off.
			_indicators[i].SetIndicator(i < count, withAnimation);
		}
	}

	/// <summary>
	/// Returns the world position of a 1-based slot using the first indicator's size, or the zero
	/// vector when the row is empty.
	/// </summary>
	public Vector3 DamageIconWorldPosition(int number) {
		return (_indicators.Count > 0)
			? this.transform.localToWorldMatrix.MultiplyPoint(GetDamageIconPosition(number, _indicators[0].size))
			: Vector3.zero;
	}

	/// <summary>
	/// With size.x 1 and spacing 0.1, slot 1 is centered at x = -0.5 and slot 2 at -0.5 - 1 - 0.1 =
	/// -1.6, so each slot steps left by width plus spacing.
	/// </summary>
	private Vector3 GetDamageIconPosition(int number, Vector2 size) {
		return new Vector3(
			- size.x * 0.5f - size.x * (number - 1) - spaceBetweenIndicatiors * (number - 1),
			0f, 0f);
	}

	private void UpdateAssets() {
		ThemeData data = ThemeManager.Instance.currentThemeData;

		foreach(GameplayDamageHudIndicator item in _indicators) {
			item.SetSprites(
				data.GameAsset("damage_off_sprite") as Sprite,
				data.GameAsset("damage_on_sprite") as Sprite);
		}
	}

	private void OnThemeAssetsReady(string themeId) {
		// An empty list means the row was not built at Init, so it is built now; a total below 2
		// still leaves it empty.
		if(_indicators.Count == 0) {
			InitIndicators(_totalDamageCount);
		}
		else {
			UpdateAssets();
		}
	}

	private void OnEnable() {
		EventManager.OnThemeAssetsReady += OnThemeAssetsReady;
	}

	private void OnDisable() {
		UnregisterEvents();
	}

	private void OnDestroy() {
		UnregisterEvents();
	}

	private void UnregisterEvents() {
		EventManager.OnThemeAssetsReady -= OnThemeAssetsReady;
	}
}
