/*
 * Samples the frame rate during play and hands the mean to the callback given to Init when the
 * game is quit. EventManager game events switch sampling on and off, and qty and the mean are
 * never reset, so samples add up over every start, pause and resume.
 */
using UnityEngine;

public class AverageFPSChecker : MonoBehaviour {
    public delegate void OnCheckCompleted(float avgFPS);
    const int ticksForAccurateFPS = 7200;

    // PROPS
    int qty;
    float currentAvgFPS;
    bool isRunning;
    OnCheckCompleted onCheckMethods;

    public void Init(OnCheckCompleted onCompleteFunction) {
        DontDestroyOnLoad(gameObject);
        this.onCheckMethods = onCompleteFunction;
    }

    void Update() {
        if (!isRunning) return;
        float currentFPS = 1.0f / Time.unscaledDeltaTime; //try to get the truth FPS value
        // Running mean without a stored sum: a mean of 60 after one frame plus a new rate of 30
        // gives qty 2 and 60 + (30 - 60) / 2 = 45.
        currentAvgFPS += ((currentFPS - currentAvgFPS) / (++qty));
    }

    void StartCheck() {
        isRunning = true;
    }

    void PauseCheck() {
        isRunning = false;
    }

    void OnGameStart() {
        StartCheck();
    }

    void OnGameOver() {
        PauseCheck();
    }

    void OnGameQuit() {
        PauseCheck();
        // Reports only after more than 7200 sampled frames.
        if (qty > ticksForAccurateFPS) {
            onCheckMethods(this.currentAvgFPS);
        }
    }

    void OnGameResume() {
        StartCheck();
    }

    void OnGamePause() {
        PauseCheck();
    }

    void OnEnable() {
        EventManager.OnGameStart += OnGameStart;
        EventManager.OnGameOver += OnGameOver;
        EventManager.OnGameQuit += OnGameQuit;
        EventManager.OnGamePause += OnGamePause;
        EventManager.OnGameResume += OnGameResume;
    }

    void OnDisable() {
        UnregisterEvents();
    }

    void OnDestroy() {
        UnregisterEvents();
    }

    void UnregisterEvents() {
        EventManager.OnGameStart -= OnGameStart;
        EventManager.OnGameOver -= OnGameOver;
        EventManager.OnGameQuit -= OnGameQuit;
        EventManager.OnGamePause -= OnGamePause;
        EventManager.OnGameResume -= OnGameResume;
    }
}
