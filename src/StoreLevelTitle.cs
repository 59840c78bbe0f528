/*
 * Shows a level heading: localized "level X" or "unlock at level X" text with the player level
 * formatted in, plus the matching unlocked or locked icon.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class StoreLevelTitle : MonoBehaviour
{
	[Header("Linked Objects")]
	public SpriteRenderer iconRenderer;
	public TextMeshPro label;

	[Header("Sprites")]
	public Sprite unlockedSprite;
	public Sprite lockedSprite;

	public void Init(long playerLevel, bool isUnlocked)
	{
		string termFormat = (isUnlocked) ? (I2.Loc.LocalizationManager.GetTermTranslation("STORE/LEVEL_X")) : (I2.Loc.LocalizationManager.GetTermTranslation("STORE/UNLOCK_AT_LEVEL_X"));
		label.text = string.Format(termFormat, playerLevel);

		iconRenderer.sprite = isUnlocked ? unlockedSprite : lockedSprite;
	}
}
