using UnityEngine;

/// <summary>
/// One step of a tutorial: the slash the player is shown, or the bonus to touch.
/// </summary>
public class TutorialAction
{
    public enum ActionType
    {
        Slash,
        BonusTouch
    }

    public readonly string tutorialName;
    public readonly ActionType type;

    // Slash: the guide the player slashes along, in world space
    public Vector3 startPoint;
    public Vector3 endPoint;

    // Bonus touch: the bonus to touch
    public Bonus bonus;

    public TutorialAction(string tutorialName, ActionType type)
    {
        this.tutorialName = tutorialName;
        this.type = type;
    }
}
