namespace iSlash
{
	/// <summary>
	/// Way an object travels along its path: Forward runs from the first point to the last, Reverse
	/// back again.
	/// </summary>
	public enum Direction
	{
		Forward,
		Reverse
	}
}
