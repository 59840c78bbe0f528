/// <summary>
/// Names of the level sets DataManager keeps; the main set holds the formations of the endless
/// game.
/// </summary>
public static class Level
{
	public const string mainLevelKey = "Main";
}
