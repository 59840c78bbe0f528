/// <summary>
/// How a moving level object turns: not at all, steadily clockwise or counter-clockwise, facing its
/// direction of travel, or turning with the distance it travels on its path (back and forth on an
/// open path). The level data stores the value as its integer; 0 is no rotation.
/// </summary>
public enum MoveableRotateType
{
	DoNotRotate = 0,
	CW,
	CCW,
	ByDirection,
	PinponOnPath,
	ReversePinponOnPath,

	/// <summary>
	/// The same value as DoNotRotate; some callers name it so.
	/// </summary>
	None = DoNotRotate
}
