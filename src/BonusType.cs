/*
 * Names the bonus kinds; None is the default zero value.
 */
using UnityEngine;

public enum BonusType
{
	None,
	Coin,
	Buddha,
	Shield,
}
