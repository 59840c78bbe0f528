/*
 * Names the booster kinds; None is currently the only value.
 */
using UnityEngine;

public enum BoosterType
{
	None,
}
