/// <summary>
/// A stick hazard moving over a shape; the game is told when it comes off its shape.
/// </summary>
public class DeathStick : MoveableObject
{
	protected override void OnDetached()
	{
		base.OnDetached();

		gameController.DetachObject(this);
	}
}
