using UnityEngine;

/// <summary>
/// Runs one tutorial at a time: the slash tutorial ends with a slice along the guide, the bonus
/// touch tutorial with the bonus caught. A completed tutorial is kept in the profile and is not
/// set again.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    [Header("Slash Tutorial")]
    public Vector3 slashGuideStart = new Vector3(-1.5f, 1f, 0f);
    public Vector3 slashGuideEnd = new Vector3(1.5f, 1f, 0f);
    // Largest angle, in degrees, between a slice and the guide that still counts as correct
    public float maxSliceAngle = 30f;

    private string _tutorialName;
    private TutorialAction _action;

    public bool hasActiveTutorial
    {
        get { return _tutorialName != null; }
    }

    /// <summary>
    /// Sets the named tutorial as the active one; false when it is not in the game data, is
    /// already completed, or another tutorial is active.
    /// </summary>
    public bool SetTutorial(string tutorialName)
    {
        if (hasActiveTutorial || !IsTutorialKnown(tutorialName) ||
            DataManager.Instance.userData.IsTutorialCompleted(tutorialName))
        {
            return false;
        }

        _tutorialName = tutorialName;
        return true;
    }

    public void StartTutorial()
    {
        if (!hasActiveTutorial)
        {
            return;
        }

        EventManager.TutorialStart(_tutorialName);

        if (_tutorialName == Tutorial.TUTORIAL_SLASH)
        {
            _action = new TutorialAction(_tutorialName, TutorialAction.ActionType.Slash);
            _action.startPoint = slashGuideStart;
            _action.endPoint = slashGuideEnd;
            EventManager.TutorialActionReady(_action);
            EventManager.TutorialActionStart(_action);
        }
    }

    public void StartBonusTutorail(Bonus bonus)
    {
        if (_tutorialName != Tutorial.TUTORIAL_BONUS_TOUCH)
        {
            return;
        }

        _action = new TutorialAction(_tutorialName, TutorialAction.ActionType.BonusTouch);
        _action.bonus = bonus;
        EventManager.TutorialActionReady(_action);
        EventManager.TutorialActionStart(_action);
    }

    /// <summary>
    /// A slice is correct in the slash tutorial when it runs along the guide, in either direction.
    /// </summary>
    public bool IsCorrectSlice(Vector3 point1, Vector3 point2)
    {
        if (_action == null || _action.type != TutorialAction.ActionType.Slash)
        {
            return false;
        }

        Vector2 slice = point2 - point1;
        Vector2 guide = _action.endPoint - _action.startPoint;
        float angle = Vector2.Angle(slice, guide);

        return Mathf.Min(angle, 180f - angle) <= maxSliceAngle;
    }

    private bool IsTutorialKnown(string tutorialName)
    {
        TutorialData[] tutorials = DataManager.Instance.tutorialsData;
        if (tutorials == null)
        {
            return false;
        }

        foreach (TutorialData data in tutorials)
        {
            if (data.name == tutorialName)
            {
                return true;
            }
        }

        return false;
    }

    private void CompleteTutorial()
    {
        string tutorialName = _tutorialName;

        if (_action != null)
        {
            EventManager.TutorialActionEnd(_action);
        }

        _action = null;
        _tutorialName = null;

        DataManager.Instance.userData.TutorialCompleted(tutorialName);
        EventManager.TutorialComplete(tutorialName);
    }

    private void OnShapeSliced(BoundaryShape shape, float slicePercentage)
    {
        if (_action != null && _action.type == TutorialAction.ActionType.Slash)
        {
            CompleteTutorial();
        }
    }

    private void OnBonusCaught(Bonus bonus)
    {
        if (_action != null && _action.type == TutorialAction.ActionType.BonusTouch && _action.bonus == bonus)
        {
            CompleteTutorial();
        }
    }

    private void OnGameReset()
    {
        // A reset game drops an unfinished tutorial; it can be set again.
        _action = null;
        _tutorialName = null;
    }

    #region Events

    private void OnEnable()
    {
        EventManager.OnShapeSliced += OnShapeSliced;
        EventManager.OnBonusCaught += OnBonusCaught;
        EventManager.OnGameReset += OnGameReset;
    }

    private void OnDisable()
    {
        EventManager.OnShapeSliced -= OnShapeSliced;
        EventManager.OnBonusCaught -= OnBonusCaught;
        EventManager.OnGameReset -= OnGameReset;
    }

    #endregion
}
