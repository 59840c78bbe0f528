/*
 * Initialises a chain segment like the head, but with no path data and the given scale.
 */
using UnityEngine;

public class DragonChild : BaseChainStar
{
	public void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position,
		float velocityAngle, float scale)
	{
		base.Init(controller, shape, parent, formationId, position, velocityAngle, null, false, scale, true);
	}
}
