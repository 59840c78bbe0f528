using UnityEngine;

/// <summary>
/// Main menu of the Menu scene: it runs the home-screen inits, opens the game scene over itself,
/// where the game waits, and starts the menu-to-game transition when Play is tapped.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    // Seconds the menu-to-game transition lasts; the game and its HUD animate in over it.
    public const float TRANSACTION_TIME_TO_GAME = 0.5f;

    #region Init

    private void Start()
    {
        QualityManager.GameInittedToHomeScreen();
        SocialPlatformManager.Instance.GameInittedToHomeScreen();

        // With the menu as its referer, the game waits for the transition instead of starting.
        SceneController.LoadSceneAsync("Game", "Menu", true);
    }

    #endregion

    #region Buttons

    private void On_ButtonUp(Button button)
    {
        if (button.buttonName == "Play")
        {
            // One transition only: the game it starts is not started again.
            button.isActive = false;
            EventManager.MainMenuTransitionStart();
        }
    }

    #endregion
}
