/// <summary>
/// A ring hazard moving over a shape; the game is told when it comes off its shape.
/// </summary>
public class DeathRing : MoveableObject
{
	protected override void OnDetached()
	{
		base.OnDetached();

		gameController.DetachObject(this);
	}
}
