using UnityEngine;

/// <summary>
/// Names the states a game can be in, from Initializing to Stopped.
/// </summary>
public enum GameStatus
{
	Initializing,
	Starting,
	Playing,
	GameOver,
	Stopped,
}
