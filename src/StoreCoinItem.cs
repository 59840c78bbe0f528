/*
 * Coin-pack tile: fills the square tile's id, title and thumbnail from a pack's settings, formats
 * the coin count into the title and adds a localized, colored badge.
 */
using I2.Loc;
using UnityEngine;

public class StoreCoinItem : StoreSquareItem
{
	public void Init(CoinPackSettingsData data, OnButtonAction onButtonClick, float badgeScale = 0.75f)
	{
		Init(data.id, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("VGOODS/COINS/X_COINS"), data.coinAmout), GetThumbnail(data.spritePath), onButtonClick);
		SetBadge(I2.Loc.LocalizationManager.GetTermTranslation(data.badgeText), data.badgeColor, badgeScale);
	}

	private Sprite GetThumbnail(string spritePath)
	{
		// Resources.Load returns null when no sprite exists at that path.
		return Resources.Load<Sprite>(spritePath);
	}
}
