/*
 * Works as a global publish/subscribe hub. Each static event is paired with a static method that
 * raises it, so code anywhere can announce game, UI, tutorial, data, audio and input changes
 * without holding references to the listeners. Listeners add handlers to these events
 * (MainController and MusicManager do so in OnEnable) and must remove them again. A static event
 * keeps each subscribed handler's target object reachable across scene loads, even after that
 * object is destroyed. Each raiser checks for a null delegate first and then runs the handlers
 * synchronously, in subscription order, on the caller's thread.
 */
using UnityEngine;

/// <summary>
/// Everything in this class is static, so subscribing or raising needs no EventManager instance in
/// the scene.
/// </summary>
public class EventManager : MonoBehaviour
{
    #region Delegates

    /// <summary>
    /// Has the same signature as SimpleAction but is a distinct delegate type: method groups
    /// convert to either one, but a SimpleAction variable cannot be assigned to an event of this
    /// type.
    /// </summary>
    public delegate void AndroidButtonAction();

    /// <summary>
    /// The new best score travels as a long, so handlers must not narrow it to int without checking
    /// the range.
    /// </summary>
    public delegate void BestScoreAction(long newBestScore);

    public delegate void BonusAction(Bonus bonus);

    /// <summary>
    /// Unlike FadeToWhiteAction, this one carries an amount, so black fades can stop short of full
    /// black; time and delay reach handlers unchanged.
    /// </summary>
    public delegate void FadeToBlackAction(float amount, float time, float delay);

    public delegate void FadeToWhiteAction(float time, float delay);

    /// <summary>
    /// Shared by the four data events below, which carry no payload; handlers must read the new
    /// data from wherever it is stored.
    /// </summary>
    public delegate void GameDataAction();

    public delegate void ObjectFireStatusAction(MoveableObject obj, bool fireStatus);

    public delegate void ObjectVisibleAction(MoveableObject obj, bool visible);

    public delegate void PopupAction(Popup popup);

    public delegate void QualitySettingsAction(QualityManager.QualityLevelSettings settings);

    public delegate void SceneAction(string name);

    public delegate void ShapeSliceAction(BoundaryShape shape, float slicePercentage);

    public delegate void SimpleAction();

    public delegate void SlashAction(string slashId);

    public delegate void ThemeAction(string themeId);

    /// <summary>
    /// Shared by the ready, start and end stages of a tutorial action, so one handler method can be
    /// subscribed to all three events.
    /// </summary>
    public delegate void TutorialActionAction(TutorialAction action);

    public delegate void TutorialEventAction(string tutorialName);

    public delegate void UserStatusAction(bool enabled);

    public delegate void VGoodAction(string vGoodId);

    public delegate void VGoodSeenAction(string vGoodKey);

    #endregion

    #region Static Events

    /// <summary>
    /// Outside this class an event can only be subscribed or unsubscribed with += and -=, so other
    /// code raises these events through the static methods below.
    /// </summary>
    public static event SimpleAction OnGameWillStart;

    public static event SimpleAction OnGameReady;

    public static event SimpleAction OnGameStart;

    public static event SimpleAction OnGameRestart;

    public static event SimpleAction OnGameOver;

    /// <summary>
    /// Separate from OnGameLateReset below; the order in which the two fire is set by whoever calls
    /// GameReset and GameLateReset, not by this class.
    /// </summary>
    public static event SimpleAction OnGameReset;

    public static event SimpleAction OnGameLateReset;

    /// <summary>
    /// Raised by GameLevelQuited, whose name differs from this event's.
    /// </summary>
    public static event SimpleAction OnGameQuit;

    public static event SimpleAction OnGamePause;

    public static event SimpleAction OnGameResume;

    public static event SimpleAction OnPlayerCollided;

    public static event ShapeSliceAction OnShapeSliced;

    public static event BonusAction OnBonusGenerated;

    public static event BonusAction OnBonusCaught;

    public static event BestScoreAction OnBestScoreChanged;

    public static event SimpleAction OnPowerComboStart;

    public static event SimpleAction OnPowerComboEnd;

    public static event ObjectVisibleAction OnObjectActionVisibilityChanged;

    public static event ObjectFireStatusAction OnObjectActionFireStatusChanged;

    public static event FadeToBlackAction OnFadeToBlack;

    public static event FadeToWhiteAction OnFadeToWhite;

    public static event TutorialEventAction OnTutorialStart;

    public static event TutorialEventAction OnTutorialComplete;

    public static event TutorialActionAction OnTutorialActionReady;

    public static event TutorialActionAction OnTutorialActionStart;

    public static event TutorialActionAction OnTutorialActionEnd;

    /// <summary>
    /// A true argument means the user turned music on; MusicManager subscribes here to start or
    /// stop its AudioSource.
    /// </summary>
    public static event UserStatusAction OnMusicStatusChanged;

    public static event UserStatusAction OnSoundStatusChanged;

    public static event UserStatusAction OnDebugOutputStatusChanged;

    public static event PopupAction OnPopupVisible;

    public static event PopupAction OnPopupInvisible;

    public static event SimpleAction OnPopupLayerVisible;

    public static event SimpleAction OnPopupLayerInvisible;

    public static event GameDataAction OnNewLevelDataReady;

    public static event GameDataAction OnNewGameSettingsReady;

    public static event GameDataAction OnLevelDataChanged;

    public static event GameDataAction OnGameSettingsChanged;
    
    public static event SimpleAction OnHardCoinCountChanged;
    
    public static event SimpleAction OnPlayerXpChanged;

    public static event VGoodAction OnVGoodChanged;

    public static event VGoodSeenAction OnVGoodSeenStatusChanged;

    public static event QualitySettingsAction OnQualitySettingsChanged;

    /// <summary>
    /// MainController listens here to show a user-data popup that was deferred until a Menu or Game
    /// scene is active.
    /// </summary>
    public static event SceneAction OnSceneChanged;

    public static event ThemeAction OnThemeAssetsReady;

    public static event SlashAction OnSlashAssetsReady;

    public static event SimpleAction OnMainMenuTransitionStart;

    public static event SimpleAction OnLanguageChanged;
    
    public static event SimpleAction OnUserDataSaved;

    /// <summary>
    /// MainController answers this event by showing a save-failed popup, or by deferring it.
    /// </summary>
    public static event SimpleAction OnUserDataSaveFailed;
    
    /// <summary>
    /// MainController shows its wait indicator on OnScreenLock and hides it on OnScreenUnlock.
    /// </summary>
    public static event SimpleAction OnScreenLock;

    public static event SimpleAction OnScreenUnlock;

    /// <summary>
    /// MainController raises this from Update when Escape is held, at most once every 0.75 seconds
    /// of unscaled time.
    /// </summary>
    public static event AndroidButtonAction OnPhysicalBackButtonPressed;

    #endregion

    #region Static Methods

    /// <summary>
    /// With no subscribers the event field is null, and invoking a null delegate throws
    /// NullReferenceException, so each raiser in this region checks before it invokes.
    /// </summary>
    public static void GameWillStart()
    {
        if (OnGameWillStart != null)
        {
            // If a handler throws, the exception reaches the caller of GameWillStart and the
            // handlers after it in the list do not run.
            OnGameWillStart();
        }
    }

    public static void GameReady()
    {
        if (OnGameReady != null)
        {
            OnGameReady();
        }
    }

    public static void GameStart()
    {
        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    public static void GameRestart()
    {
        if (OnGameRestart != null)
        {
            OnGameRestart();
        }
    }

    public static void GameOver()
    {
        if (OnGameOver != null)
        {
            OnGameOver();
        }
    }

    /// <summary>
    /// Raises OnGameLateReset. Which of this and GameReset runs first depends on the caller.
    /// </summary>
    public static void GameLateReset()
    {
        if (OnGameLateReset != null)
        {
            OnGameLateReset();
        }
    }

    public static void GameReset()
    {
        if (OnGameReset != null)
        {
            OnGameReset();
        }
    }
    
    /// <summary>
    /// Raises OnGameQuit; search for that name to find the listeners.
    /// </summary>
    public static void GameLevelQuited()
    {
        if (OnGameQuit != null)
        {
            OnGameQuit();
        }
    }

    public static void PlayerCollided()
    {
        if (OnPlayerCollided != null)
        {
            OnPlayerCollided();
        }
    }

    /// <summary>
    /// Raises OnGamePause; GameResumed below raises OnGameResume.
    /// </summary>
    public static void GamePaused()
    {
        if (OnGamePause != null)
        {
            OnGamePause();
        }
    }

    public static void GameResumed()
    {
        if (OnGameResume != null)
        {
            OnGameResume();
        }
    }

    /// <summary>
    /// The shape and the slice percentage are passed through as given; nothing is checked or
    /// clamped here.
    /// </summary>
    public static void ShapeSliced(BoundaryShape boundaryShape, float slicePercentage)
    {
        if (OnShapeSliced != null)
        {
            OnShapeSliced(boundaryShape, slicePercentage);
        }
    }

    public static void BonusGenerated(Bonus bonus)
    {
        if (OnBonusGenerated != null)
        {
            OnBonusGenerated(bonus);
        }
    }

    public static void BonusCaught(Bonus bonus)
    {
        if (OnBonusCaught != null)
        {
            OnBonusCaught(bonus);
        }
    }

    /// <summary>
    /// Forwards the value without comparing it to any earlier best score, so deciding that the
    /// score really changed is the caller's job.
    /// </summary>
    public static void BestScoreChanged(long newBestScore)
    {
        if (OnBestScoreChanged != null)
        {
            OnBestScoreChanged(newBestScore);
        }
    }

    public static void PowerComboStart()
    {
        if (OnPowerComboStart != null)
        {
            OnPowerComboStart();
        }
    }

    public static void PowerComboEnd()
    {
        if (OnPowerComboEnd != null)
        {
            OnPowerComboEnd();
        }
    }

    public static void ObjectActionVisibilityChanged(MoveableObject obj, bool visible)
    {
        if (OnObjectActionVisibilityChanged != null)
        {
            OnObjectActionVisibilityChanged(obj, visible);
        }
    }

    public static void ObjectActionFireStatusChanged(MoveableObject obj, bool fireStatus)
    {
        if (OnObjectActionFireStatusChanged != null)
        {
            OnObjectActionFireStatusChanged(obj, fireStatus);
        }
    }

    /// <summary>
    /// A call that leaves out delay reaches handlers with delay 0. For example, FadeToBlack(1f,
    /// 0.5f) delivers amount 1, time 0.5 and delay 0.
    /// </summary>
    public static void FadeToBlack(float amount, float time, float delay = 0)
    {
        if (OnFadeToBlack != null)
        {
            OnFadeToBlack(amount, time, delay);
        }
    }

    /// <summary>
    /// Same defaulting as FadeToBlack: a missing delay arrives as 0.
    /// </summary>
    public static void FadeToWhite(float time, float delay = 0)
    {
        if (OnFadeToWhite != null)
        {
            OnFadeToWhite(time, delay);
        }
    }

    public static void TutorialStart(string tutorialName)
    {
        if (OnTutorialStart != null)
        {
            OnTutorialStart(tutorialName);
        }
    }

    public static void TutorialComplete(string tutorialName)
    {
        if (OnTutorialComplete != null)
        {
            OnTutorialComplete(tutorialName);
        }
    }

    public static void TutorialActionReady(TutorialAction action)
    {
        if (OnTutorialActionReady != null)
        {
            OnTutorialActionReady(action);
        }
    }

    public static void TutorialActionStart(TutorialAction action)
    {
        if (OnTutorialActionStart != null)
        {
            OnTutorialActionStart(action);
        }
    }

    public static void TutorialActionEnd(TutorialAction action)
    {
        if (OnTutorialActionEnd != null)
        {
            OnTutorialActionEnd(action);
        }
    }

    /// <summary>
    /// The flag is the new state, not a toggle, so raising it twice with the same value repeats the
    /// same effect on listeners.
    /// </summary>
    public static void MusicStatusChanged(bool enabled)
    {
        if (OnMusicStatusChanged != null)
        {
            OnMusicStatusChanged(enabled);
        }
    }

    public static void SoundStatusChanged(bool enabled)
    {
        if (OnSoundStatusChanged != null)
        {
            OnSoundStatusChanged(enabled);
        }
    }

    public static void DebugOutputStatusChanged(bool enabled)
    {
        if (OnDebugOutputStatusChanged != null)
        {
            OnDebugOutputStatusChanged(enabled);
        }
    }

    public static void PopupVisible(Popup popup)
    {
        if (OnPopupVisible != null)
        {
            OnPopupVisible(popup);
        }
    }

    public static void PopupInvisible(Popup popup)
    {
        if (OnPopupInvisible != null)
        {
            OnPopupInvisible(popup);
        }
    }

    public static void PopupLayerVisible()
    {
        if (OnPopupLayerVisible != null)
        {
            OnPopupLayerVisible();
        }
    }

    public static void PopupLayerInvisible()
    {
        if (OnPopupLayerInvisible != null)
        {
            OnPopupLayerInvisible();
        }
    }

    public static void NewLevelDataReady()
    {
        if (OnNewLevelDataReady != null)
        {
            OnNewLevelDataReady();
        }
    }

    public static void NewGameSettingsReady()
    {
        if (OnNewGameSettingsReady != null)
        {
            OnNewGameSettingsReady();
        }
    }

    public static void LevelDataChanged()
    {
        if (OnLevelDataChanged != null)
        {
            OnLevelDataChanged();
        }
    }

    public static void GameSettingsChanged()
    {
        if (OnGameSettingsChanged != null)
        {
            OnGameSettingsChanged();
        }
    }
    
    public static void HardCoinCountChanged()
    {
        if (OnHardCoinCountChanged != null)
        {
            OnHardCoinCountChanged();
        }
    }
    
    public static void PlayerXpChanged()
    {
        if (OnPlayerXpChanged != null)
        {
            OnPlayerXpChanged();
        }
    }

    public static void VGoodChanged(string vGoodId)
    {
        if (OnVGoodChanged != null)
        {
            OnVGoodChanged(vGoodId);
        }
    }

    public static void VGoodSeenStatusChanged(string vGoodKey)
    {
        if (OnVGoodSeenStatusChanged != null)
        {
            OnVGoodSeenStatusChanged(vGoodKey);
        }
    }

    public static void QualitySettingsChanged(QualityManager.QualityLevelSettings settings)
    {
        if (OnQualitySettingsChanged != null)
        {
            OnQualitySettingsChanged(settings);
        }
    }

    /// <summary>
    /// The scene name is passed as given; MainController compares it against the literal names Menu
    /// and Game.
    /// </summary>
    public static void SceneChanged(string name)
    {
        if (OnSceneChanged != null)
        {
            OnSceneChanged(name);
        }
    }

    public static void ThemeAssetsReady(string themeId)
    {
        if (OnThemeAssetsReady != null)
        {
            OnThemeAssetsReady(themeId);
        }
    }
    
    /// <summary>
    /// Raises OnSlashAssetsReady; the method name is singular, the event plural.
    /// </summary>
    public static void SlashAssetReady(string slashId)
    {
        if (OnSlashAssetsReady != null)
        {
            OnSlashAssetsReady(slashId);
        }
    }

    public static void MainMenuTransitionStart()
    {
        if (OnMainMenuTransitionStart != null)
        {
            OnMainMenuTransitionStart();
        }
    }

    public static void LanguageChanged()
    {
        if (OnLanguageChanged != null)
        {
            OnLanguageChanged();
        }
    }
    
    public static void UserDataSaved()
    {
        if (OnUserDataSaved != null)
        {
            OnUserDataSaved();
        }
    }
    
    /// <summary>
    /// Has no payload, so listeners cannot tell which save failed or why.
    /// </summary>
    public static void UserDataSaveFailed()
    {
        if (OnUserDataSaveFailed != null)
        {
            OnUserDataSaveFailed();
        }
    }

    /// <summary>
    /// Calls are not counted: one ScreenUnlock hides the indicator however many ScreenLock calls
    /// came before.
    /// </summary>
    public static void ScreenLock()
    {
        if (OnScreenLock != null)
        {
            OnScreenLock();
        }
    }

    public static void ScreenUnlock()
    {
        if (OnScreenUnlock != null)
        {
            OnScreenUnlock();
        }
    }

    /// <summary>
    /// The only raiser shown is MainController.Update, which throttles repeats while the key is
    /// held.
    /// </summary>
    public static void PhysicalBackButtonPressed()
    {
        if (OnPhysicalBackButtonPressed != null)
        {
            OnPhysicalBackButtonPressed();
        }
    }

    #endregion
}
