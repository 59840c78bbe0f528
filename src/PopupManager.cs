/// <summary>
/// Static factory for the game's popups. Each method asks the stored PopupController for a popup by
/// name, casts its content to the type that popup is expected to carry, initializes it with the
/// caller's data and returns the popup. SetController has to be called first, because every factory
/// dereferences the stored controller. A content of another type makes the cast throw
/// InvalidCastException.
/// </summary>
public static class PopupManager {
  private static PopupController popupController = null;

  public static void SetController(PopupController controller) {
    popupController = controller;
  }

  public static Popup CreateGameOver(GameController gameController) {
    Popup popup = popupController.CreatePopup("Game Over");
    GameOverContent content = (GameOverContent)popup.content;
    content.Init(gameController);
    return popup;
  }

  public static Popup CreateSaveMe(GameController gameController) {
    Popup popup = popupController.CreatePopup("Save Me");
    SaveMeContent content = (SaveMeContent)popup.content;
    content.Init(gameController);

    return popup;
  }

  public static Popup CreatePause(GameController gameController) {
    Popup popup = popupController.CreatePopup("Pause");
    PauseContent content = (PauseContent)popup.content;
    content.Init(gameController);
    return popup;
  }

  public static Popup CreateHowToPlayPopup(GameController gameController, int slideNumber) {
    Popup popup = popupController.CreatePopup("How To Play");
    HowToPlayContent content = (HowToPlayContent)popup.content;
    content.Init(gameController, slideNumber);
    return popup;
  }

  public static Popup CreatePlayerLevelUpPopup(long playerLevel, int coinReward) {
    Popup popup = popupController.CreatePopup("Player Level Up");
    PlayerLevelUpContent content = (PlayerLevelUpContent)popup.content;
    content.Init(playerLevel, coinReward);
    return popup;
  }
  
	/// <summary>
	/// The generic error and the save-failure popup share the Error popup and differ only in the
	/// localized title and message terms; both use the OK term for the button.
	/// </summary>
	public static Popup CreateError() {
    Popup popup = popupController.CreatePopup("Error");
    ErrorContent content = (ErrorContent)popup.content;
		content.Init(I2.Loc.LocalizationManager.GetTermTranslation("ERROR/OPS"),
			I2.Loc.LocalizationManager.GetTermTranslation("ERROR/UNEXPECTED"),
			I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/OK"));
    return popup;
  }

	public static Popup CreateUserDataSaveFailed() {
		Popup popup = popupController.CreatePopup("Error");
		ErrorContent content = (ErrorContent)popup.content;
		content.Init(I2.Loc.LocalizationManager.GetTermTranslation("ERROR/CANT_SAVE"),
			I2.Loc.LocalizationManager.GetTermTranslation("ERROR/CANT_SAVE_TEXT"),
			I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/OK"));
		return popup;
	}

	/// <summary>
	/// Tab and extra data default to null and are handed to the content's Init unchanged.
	/// </summary>
	public static Popup CreateStore(string refererInfo, string selectedTab = null, string extraData = null) {
    Popup popup = popupController.CreatePopup("Store");
		StoreContent storeContent = (StoreContent)popup.content;
		storeContent.Init(refererInfo, selectedTab, extraData);
		return popup;
	}

	/// <summary>
	/// The callback is passed to the content's Init and is not invoked here.
	/// </summary>
	public static Popup NotEnoughCoin(int neededCoin, NotEnoughCoinContent.OnButtonAction moreOptionsButtonAction) {
		Popup popup = popupController.CreatePopup("Not Enough Coin");
		NotEnoughCoinContent content = (NotEnoughCoinContent)popup.content;
		content.Init(neededCoin, moreOptionsButtonAction);
		return popup;
	}
}
