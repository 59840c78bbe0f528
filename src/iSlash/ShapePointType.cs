namespace iSlash
{
	/// <summary>
	/// The kind of a shape's corner point: an Iron point starts an iron edge. The level data stores
	/// the value as its integer (0 or 1).
	/// </summary>
	public enum ShapePointType
	{
		Normal = 0,
		Iron = 1
	}
}
