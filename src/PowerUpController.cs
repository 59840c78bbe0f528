using System.Collections;
using UnityEngine;

/// <summary>
/// The buddha power-up, a timed slow-down of the game, and the shields that take a hit instead of
/// the balloon. The buddha timer is impermanent: it stops with the game and goes on when the game
/// starts again.
/// </summary>
public class PowerUpController : MonoBehaviour
{
    // Game speed while the buddha power-up is active
    public static readonly float buddhaTimeFactor = 0.4f;

    [Header("Settings")]
    // Seconds a shown power-up stays on screen
    public float showTime = 1f;

    [Header("Linked Objects")]
    public GameController gameController;

    private int _shieldCount;

    private bool _isBuddhaActive;
    private float _buddhaTimeLeft;
    private bool _timersRunning;

    public int shieldCount
    {
        get { return _shieldCount; }
    }

    /// <summary>
    /// Starts the buddha power-up, or rewinds its timer when it is already active.
    /// </summary>
    public void UseBuddhaPowerUp()
    {
        _buddhaTimeLeft = DataManager.Instance.powerUpSettings.buddhaDuration;
        _timersRunning = true;

        if (_isBuddhaActive)
        {
            gameController.OnBuddhaPowerUpTimerRewinded();
            return;
        }

        _isBuddhaActive = true;
        gameController.OnBuddhaPowerUpStart();
    }

    /// <summary>
    /// Adds a shield, up to the most the settings allow when limited; shown on screen when asked.
    /// </summary>
    public void AddShieldPowerUp(bool show, bool limited)
    {
        if (limited && _shieldCount >= DataManager.Instance.powerUpSettings.maxShieldCount)
        {
            return;
        }

        _shieldCount++;

        if (show)
        {
            StartCoroutine(ShowPowerUp());
        }
    }

    public void UseShieldPowerUp()
    {
        if (_shieldCount > 0)
        {
            _shieldCount--;
        }
    }

    public void StopImpermanentTimers()
    {
        _timersRunning = false;
    }

    private IEnumerator ShowPowerUp()
    {
        gameController.OnPowerUpShowStart();

        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(showTime));

        gameController.OnPowerUpShowEnd();
    }

    private void Update()
    {
        // The buddha timer runs in real time, not in the slowed game time; a stopped game
        // (speed 0) holds it.
        if (!_isBuddhaActive || !_timersRunning || Time.timeScale == 0f)
        {
            return;
        }

        _buddhaTimeLeft -= Time.unscaledDeltaTime;
        if (_buddhaTimeLeft <= 0f)
        {
            _isBuddhaActive = false;
            gameController.OnBuddhaPowerUpDidFinish();
        }
    }

    private void OnGameStart()
    {
        _timersRunning = true;
    }

    private void OnGameReset()
    {
        _shieldCount = 0;

        if (_isBuddhaActive)
        {
            _isBuddhaActive = false;
            gameController.OnBuddhaPowerUpInterrupted();
        }
    }

    #region Events

    private void OnEnable()
    {
        EventManager.OnGameStart += OnGameStart;
        EventManager.OnGameReset += OnGameReset;
    }

    private void OnDisable()
    {
        EventManager.OnGameStart -= OnGameStart;
        EventManager.OnGameReset -= OnGameReset;
    }

    #endregion
}
