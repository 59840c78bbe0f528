using Analytics;
using iSlash;

/// <summary>
/// Hands the game's analytics events to the analytics service: design events (with an optional
/// value), errors, the start and end of a game, and resources gained. Nothing is sent when
/// Config.SEND_ANALYTICS_DATA is off.
/// </summary>
public static class AnalyticsManager
{
	public enum ResourceCurrency
	{
		HardCoin
	}

	public enum ResourceItemType
	{
		IAP
	}

	/// <summary>
	/// The progression every game is logged under.
	/// </summary>
	private const string gameProgression = "Game";

	public static void Init()
	{
		if (!Config.SEND_ANALYTICS_DATA)
		{
			return;
		}

		AnalyticsService.Initialize();
	}

	public static void LogEvent(string eventName)
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendDesignEvent(eventName, null);
		}
	}

	public static void LogEvent(string eventName, float value)
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendDesignEvent(eventName, value);
		}
	}

	public static void LogError(string message)
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendErrorEvent(message);
		}
	}

	public static void LevelStart()
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendProgressionEvent("Start", gameProgression, null);
		}
	}

	public static void LevelEnd(int score)
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendProgressionEvent("Complete", gameProgression, score);
		}
	}

	/// <summary>
	/// A resource the player gained ("Source" flow): the currency, amount, how it was gained and
	/// the item that gave it.
	/// </summary>
	public static void GainResource(ResourceCurrency currency, int amount, ResourceItemType itemType, string itemId)
	{
		if (Config.SEND_ANALYTICS_DATA)
		{
			AnalyticsService.SendResourceEvent("Source", currency.ToString(), amount, itemType.ToString(), itemId);
		}
	}
}
