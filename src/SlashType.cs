/// <summary>
/// The slash the player cuts with; each has its own ray effect.
/// </summary>
public enum SlashType
{
    NormalSlash,
    PowerSlash
}
