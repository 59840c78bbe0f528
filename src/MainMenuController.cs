using UnityEngine;

/// <summary>
/// Main menu of the Menu scene; the game scene reads only the length of its menu-to-game
/// transition.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    // Seconds the menu-to-game transition lasts; the game and its HUD animate in over it.
    public const float TRANSACTION_TIME_TO_GAME = 0.5f;
}
