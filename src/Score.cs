/// <summary>
/// Score helpers over the score settings of the game data.
/// </summary>
public static class Score
{
	/// <summary>
	/// The tier a score reaches: the tier with the highest minScore at or below the score. The
	/// settings keep the tiers in XML order, so every tier is looked at; on equal minScores the
	/// first one listed wins. 0 when the score reaches no tier.
	/// </summary>
	public static int ScoreTier(int score)
	{
		int tier = 0;
		bool found = false;
		int foundMinScore = 0;

		foreach (ScoreSettings.ScoreTier scoreTier in DataManager.Instance.scoreSettings.tiers)
		{
			if (scoreTier.minScore <= score && (!found || scoreTier.minScore > foundMinScore))
			{
				found = true;
				foundMinScore = scoreTier.minScore;
				tier = scoreTier.tier;
			}
		}

		return tier;
	}
}
