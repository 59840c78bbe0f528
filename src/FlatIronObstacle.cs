/*
 * Sets the obstacle type to FlatIron, then runs the base Awake.
 */
using UnityEngine;

public class FlatIronObstacle : Obstacle 
{
	#region MonoBehaviour
	protected override void Awake ()
	{
		_type = ObstacleType.FlatIron;

		base.Awake ();
	}
	#endregion
}
