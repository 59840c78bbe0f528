/// <summary>
/// A decal sits on its shape while Available; once kicked it flies off and cannot be kicked again.
/// </summary>
public enum DecalStatus
{
	Available,
	Kicked
}
