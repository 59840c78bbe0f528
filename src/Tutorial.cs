/// <summary>
/// Names of the tutorials; the profile records a completed tutorial under its name.
/// </summary>
public static class Tutorial
{
    public const string TUTORIAL_SLASH = "SlashTutorial";
    public const string TUTORIAL_BONUS_TOUCH = "BonusTouchTutorial";
}
