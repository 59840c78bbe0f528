/*
 * String constants holding the identifiers of one leaderboard and one achievement.
 */
using UnityEngine;

public static class GPGSIds
{
	public const string leaderboard_best_ninjas = "LEADERBOARD_ID_PLACEHOLDER";
	public const string achievement_welcome = "ACHIEVEMENT_ID_PLACEHOLDER";
}
