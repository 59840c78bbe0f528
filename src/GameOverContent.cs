/*
 * Runs the game-over popup: it shows the round's score and coins, commits them to saved user data,
 * and plays a chain of reward animations. Init must run before the popup's show step, because it
 * reads the stored best score before UpdateUserData overwrites it. The show step may first wait
 * for an interstitial ad, then runs a staggered intro whose end reports the score and starts
 * DoNextAction. DoNextAction picks the first pending step: score count-up (with optional
 * high-score stamp), XP particles, coin particles with a coin-doubler offer, level-up popup,
 * notification permission, or store review. Shared boolean flags keep each animation to a single
 * run and decide which finishing animation moves the chain on.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Ixtefen;

/// <summary>
/// Popup content for the end of a round; the hosting popup drives it through the PopupContent
/// overrides and button callbacks below.
/// </summary>
public class GameOverContent : PopupContent {
    #region Variables
    
    /// <summary>
    /// Source of the round's score, coin count and meters, and the object that restarts the game.
    /// </summary>
    private GameController _gameController;
    private float _score;
    /// <summary>
    /// Player level captured before this round's score is applied, so OnTransactionAnimComplete can
    /// detect a level-up.
    /// </summary>
    private float _oldPlayerLevel;
    /// <summary>
    /// Set in Init from the best score before it is updated; true only when a previous best above
    /// zero was beaten.
    /// </summary>
    private bool _willShowHighScoreStamp;
    private bool _willShowLevelUpPopup;
    private ParticleSystem _scoreParticle;
    /// <summary>
    /// The Playing flags mark an XP or coin animation still running; the Played flags make each
    /// animation start at most once even though several paths call it.
    /// </summary>
    private bool _isXpAnimPlaying;
    private bool _isXpAnimPlayed;
    private bool _isCoinAnimPlaying;
    private bool _isCoinAnimPlayed;
    /// <summary>
    /// Set only while this content's double-coin video runs, so OnRewardedVideoStart ignores videos
    /// started elsewhere.
    /// </summary>
    private bool _isRewardedVideoPlaying;

    /// <summary>
    /// Public because HOTween tweens this field by its string name in SetScore; renaming it breaks
    /// that tween, and NonSerialized keeps it out of saved component data.
    /// </summary>
    [System.NonSerialized]
    public int _scoreForAnim;
    /// <summary>
    /// Tweened by name in SetCoinCount; _SetCoinCount also writes it so the next tween starts from
    /// the value on screen.
    /// </summary>
    [System.NonSerialized]
    public int _coinForAnim;
    
    #endregion
    
    #region Inspector Variables
    
    [Header("Linked Objects")]
    public Transform senseiContainer;
    public SpriteRenderer spriteRendererSensei;
    public TextMeshPro labelScore;
    public TextMeshPro labelScoreTitle;
    public TextMeshPro labelRewardTitle;
    public Transform coinContainer;
    public TextMeshPro labelCoinCount;
    public SpriteRenderer spriteRendererCoinIcon;
    public Transform fxWheel;
    public Transform highScoreStamp;
    public GameObject particleConfetti;
    public ScoreBar scoreBar;

    [Space(10)]
    public Transform scoreAndCoinContainer;
    public Transform ribbon;
    public Transform ribbonBack;
    public SpriteRenderer spriteRendererSenseiBg;

    [Space(10)]
    public StandardButton buttonPlay;
    public StandardButton buttonNoAds;
    public StandardButton buttonLeaderboard;
    public StandardButton buttonStore;
    public Button buttonCoinDoubler;
    
    [Space(10)]
    public TextMeshPro debugLabel;
    
    [Header("Sprites")]
    public Sprite[] tierOneSenseiSprites;
    public Sprite[] tierTwoSenseiSprites;
    public Sprite[] tierThreeSenseiSprites;

    [Header("Sounds")]
    public AudioClip stampSound;
    public AudioClip xpStarDustSound;

    [Header("Prefabs")]
    public GameObject scoreParticlesPrefab;
    public GameObject coinEarnAnimationPrefab;
    
    #endregion
    
    #region Vars
    
    /// <summary>
    /// False while a level-up popup or rewarded video is pending; it then overrides button states
    /// pushed by the popup system.
    /// </summary>
    private bool _isInteractionEnabled = true;
    /// <summary>
    /// Cleared while another popup is visible so the background wheel stops turning.
    /// </summary>
    private bool _isWheelAnimEnabled = true;
    /// <summary>
    /// Show or hide completion callback, stored because it must fire from tween or ad callbacks
    /// that don't carry it.
    /// </summary>
    private PopupContent.TransactionAnimAction onTransactionCompleteAction;

    #endregion

    #region Main Methods
    
    /// <summary>
    /// Sets up visuals from the round results and hides every animated part so PlayShowAnimation
    /// can reveal it.
    /// </summary>
    public void Init(GameController gameController) {
        _gameController = gameController;

        UserData userData = DataManager.Instance.userData;

        // Sensei
        int score = _gameController.score;
        int scoreTier = Score.ScoreTier(score);
        Sprite[] senseiSprites = null;
        // Scores of tier 3 or higher share the top set; anything below 2 uses tier one. The chosen
        // array must not be empty, as Random.Range with an int upper bound excludes that bound.
        if (scoreTier >= 3)
            senseiSprites = tierThreeSenseiSprites;
        else if (scoreTier == 2)
            senseiSprites = tierTwoSenseiSprites;
        else
            senseiSprites = tierOneSenseiSprites;
        
        spriteRendererSensei.sprite = senseiSprites[Random.Range(0, senseiSprites.Length)];
            
        // Score Title
        labelScoreTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("GAMEOVER/SCORE_TITLE");
        labelRewardTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("GAMEOVER/REWARD_TITLE");
        
        // Score bar
        int barMax = 2500;
        // The bar's maximum grows in 2500 steps until it sits at least 1000 above the larger of
        // the best and current score. Example: best 1800, score 1200 gives a milestone of 1800;
        // 2500 leaves only 700, so the max becomes 5000.
        int playerBestScore = (int) userData.playerBestScore;
        int currentScoreMilestone = Mathf.Max(playerBestScore, score);
        while (barMax - currentScoreMilestone < 1000) {
            barMax += 2500;
        }

        // Uses the best score as stored before this round; UpdateUserData raises it later.
        scoreBar.Init(0, barMax, score, playerBestScore, 85);
        
        // Score
        SetScoreLabel(0);
        // Must be computed here, before OnPopupContentShowAnimStart calls UpdateUserData and may
        // overwrite playerBestScore.
        _willShowHighScoreStamp = (score > userData.playerBestScore) && userData.playerBestScore > 0;

        // Music
        MusicManager.Instance.Play("Game Over");

        // Button fix
        buttonPlay.color = new Color(1, 1, 1, 0);
        // Buttons start fully transparent because PlayShowAnimation tweens their colour To opaque
        // rather than From transparent.
        buttonNoAds.color = new Color(1, 1, 1, 0);
        buttonStore.color = new Color(1, 1, 1, 0);
        buttonLeaderboard.color = new Color(1, 1, 1, 0);
        // The coin doubler stays at zero scale until ShowCoinDoublerButton grows it after the coin
        // animation.
        buttonCoinDoubler.transform.localScale = new Vector3(0, 0, 1);
        
        spriteRendererSenseiBg.gameObject.SetActive(false);
        spriteRendererSensei.gameObject.SetActive(false);
        scoreAndCoinContainer.gameObject.SetActive(false);
        ribbon.gameObject.SetActive(false);
        ribbonBack.gameObject.SetActive(false);
        fxWheel.gameObject.SetActive(false);
        highScoreStamp.gameObject.SetActive(false);
        particleConfetti.SetActive(false);

        // Score bar
        Vector3 scoreBarPos = scoreBar.transform.localPosition;
        // Places the bar 0.2 world units inside the left screen edge, converted to local units by
        // this object's world scale, then 1.5 further left; PlayShowAnimation slides it back 1.5
        // to the right.
        scoreBarPos.x = (-Device.orthoScreenWidth * 0.5f + 0.2f) / transform.lossyScale.x - 1.5f;
        scoreBar.transform.localPosition = scoreBarPos;

        userData.SetGameOverCount(userData.gameOverCount + 1, false);

        // With debug output on, the label shows this round's meters and the stored maximum, to two
        // decimals.
        if (DataManager.Instance.isDebugOutputEnabled) {
            debugLabel.gameObject.SetActive(true);
            debugLabel.text = "Meters: " + _gameController.meters.ToString("F2") + "\nMax Meters: " + DataManager.Instance.userData.maxReachedMeters.ToString("F2");
        }
        else {
            debugLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns the wheel 10 degrees per second on unscaled time, so it keeps moving when the game's
    /// time scale is zero.
    /// </summary>
    private void Update() {
        if (_isWheelAnimEnabled) {
            fxWheel.Rotate(0, 0, 10 * Time.unscaledDeltaTime);
        }
    }
    
    #endregion

    #region Show / Hide

    /// <summary>
    /// Staggered intro: background at 0s, ribbon at 0.15s, sensei and back ribbon at 0.25s, score
    /// container and wheel at 0.4s, buttons every 0.05s from 0.6s. The Store button's fade (0.75 +
    /// 0.35 = 1.1s) fires OnShowAnimationComplete; the score bar's 0.85s slide ends after it.
    /// </summary>
    private void PlayShowAnimation(PopupContent.TransactionAnimAction onTransactionComplete) {
        onTransactionCompleteAction = onTransactionComplete;
        spriteRendererSenseiBg.gameObject.SetActive(true);
        // HOTween.From animates from the given value back to the current one, so each part grows
        // from zero into its layout position.
        HOTween.From(spriteRendererSenseiBg.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));
        HOTween.From(spriteRendererSenseiBg, 0.4f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseOutBack));
        
        ribbon.gameObject.SetActive(true);
        // The ribbon is squashed on x here and tweened To full scale, opening sideways after a
        // 0.15s delay.
        ribbon.localScale = new Vector3(0, 1, 1);
        HOTween.To(ribbon, 0.4f, new TweenParms().Delay(0.15f).Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));

        spriteRendererSensei.gameObject.SetActive(true);
        HOTween.From(spriteRendererSensei.transform, 0.4f, new TweenParms().Delay(0.25f).Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseOutBack));
        
        ribbonBack.gameObject.SetActive(true);
        HOTween.From(ribbonBack, 0.5f, new TweenParms().Delay(0.25f).Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseOutBack));

        // The container drops 2 units into place; its OnStart fires after the 0.4s delay and
        // activates it.
        HOTween.From(scoreAndCoinContainer, 0.5f, new TweenParms().Delay(0.4f).OnStart(OnScoreContainerStart).Prop("localPosition", scoreAndCoinContainer.localPosition + new Vector3(0, 2f, 0)).Ease(EaseType.EaseOutBack));
        
        fxWheel.gameObject.SetActive(true);
        HOTween.From(fxWheel, 0.4f, new TweenParms().Delay(0.4f).Prop("localScale", new Vector3(0, 0, 1)));
        
        // Buttons
        HOTween.From(buttonPlay.transform, 0.35f, new TweenParms().Delay(0.6f).Prop("localPosition", buttonPlay.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseOutSine));
        HOTween.To(buttonPlay, 0.35f, new TweenParms().Delay(0.6f).Prop("color", new Color(1, 1, 1, 1)));

        HOTween.From(buttonNoAds.transform, 0.35f, new TweenParms().Delay(0.65f).Prop("localPosition", buttonNoAds.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseOutSine));
        HOTween.To(buttonNoAds, 0.35f, new TweenParms().Delay(0.65f).Prop("color", new Color(1, 1, 1, 1)));
        
        HOTween.From(buttonLeaderboard.transform, 0.35f, new TweenParms().Delay(0.7f).Prop("localPosition", buttonLeaderboard.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseOutSine));
        HOTween.To(buttonLeaderboard, 0.35f, new TweenParms().Delay(0.7f).Prop("color", new Color(1, 1, 1, 1)));

        HOTween.From(buttonStore.transform, 0.35f, new TweenParms().Delay(0.75f).Prop("localPosition", buttonStore.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseOutSine));
        HOTween.To(buttonStore, 0.35f, new TweenParms().Delay(0.75f).Prop("color", new Color(1, 1, 1, 1)).OnComplete(OnShowAnimationComplete));
        
        // Score bar
        HOTween.To(scoreBar.transform, 0.35f, new TweenParms().Delay(0.85f).Prop("localPosition", scoreBar.transform.localPosition + new Vector3(1.5f, 0, 0)).Ease(EaseType.EaseOutBack));
    }

    /// <summary>
    /// Activates the container only when its tween begins and fills the coin label with the
    /// uncounted round total.
    /// </summary>
    private void OnScoreContainerStart() {
        scoreAndCoinContainer.gameObject.SetActive(true);
        SetCoinCount(_gameController.coinCount);
    }
    
    /// <summary>
    /// Starts the Play button's attraction effect, hands control back to the popup, then begins the
    /// reward chain.
    /// </summary>
    private void OnShowAnimationComplete() {
        buttonPlay.SetAttractionAnimation(true);

        if (onTransactionCompleteAction != null)
            onTransactionCompleteAction();

        OnTransactionAnimComplete();
    }

    /// <summary>
    /// Reverses the intro. The Leaderboard tween has the longest delay (0.3 + 0.25 = 0.55s), so its
    /// OnComplete ends the hide; every other tween is done by then.
    /// </summary>
    private void HideAnimation(PopupContent.TransactionAnimAction onTransactionComplete) {
        // Hide
        this.onTransactionCompleteAction = onTransactionComplete;
        HOTween.To(spriteRendererSensei.transform, 0.35f, new TweenParms().Prop("localScale", new Vector3(0.35f, 0.35f, 1)).Ease(EaseType.EaseInBack));
        HOTween.To(spriteRendererSensei, 0.35f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
        
        HOTween.To(scoreAndCoinContainer, 0.35f, new TweenParms().Prop("localPosition", scoreAndCoinContainer.localPosition + new Vector3(0, 2f, 0)).OnComplete(OnScoreContainerDisappear).Ease(EaseType.EaseInBack));
        
        HOTween.To(ribbonBack, 0.2f, new TweenParms().Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseInBack));
        HOTween.To(ribbon, 0.2f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(0, 1, 1)).Ease(EaseType.EaseInBack));
        
        HOTween.To(scoreBar.transform, 0.35f, new TweenParms().Prop("localPosition", scoreBar.transform.localPosition - new Vector3(1.5f, 0, 0)).Ease(EaseType.EaseInBack));

        HOTween.To(spriteRendererSenseiBg.transform, 0.2f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(0.35f, 0.35f, 1)).Ease(EaseType.EaseInSine));
        HOTween.To(spriteRendererSenseiBg, 0.2f, new TweenParms().Delay(0.2f).Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInBack));
        
        HOTween.To(fxWheel, 0.3f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(0, 0, 1)));

        HOTween.To(buttonPlay, 0.25f, new TweenParms().Delay(0.15f).Prop("color", new Color(1, 1, 1, 0)));
        HOTween.To(buttonPlay.transform, 0.25f, new TweenParms().Delay(0.15f).Prop("localPosition", buttonPlay.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseInSine));

        HOTween.To(buttonLeaderboard, 0.25f, new TweenParms().Delay(0.30f).Prop("color", new Color(1, 1, 1, 0)));
        HOTween.To(buttonLeaderboard.transform, 0.25f, new TweenParms().Delay(0.30f).Prop("localPosition", buttonLeaderboard.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseInSine).OnComplete(OnHideAnimationCompleted));

        HOTween.To(buttonNoAds, 0.25f, new TweenParms().Delay(0.25f).Prop("color", new Color(1, 1, 1, 0)));
        HOTween.To(buttonNoAds.transform, 0.25f, new TweenParms().Delay(0.25f).Prop("localPosition", buttonNoAds.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseInSine));

        HOTween.To(buttonStore, 0.25f, new TweenParms().Delay(0.20f).Prop("color", new Color(1, 1, 1, 0)));
        HOTween.To(buttonStore.transform, 0.25f, new TweenParms().Delay(0.20f).Prop("localPosition", buttonStore.transform.localPosition - new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseInSine));

        // The stamp is animated out only if OnScoreAnimationCompleted activated it.
        if (highScoreStamp.gameObject.activeSelf) {
            HOTween.To(highScoreStamp, 0.25f, new TweenParms().Delay(0.1f).Prop("localPosition", new Vector3(0.5f, 0.5f, 1)).Ease(EaseType.EaseInBack));
            HOTween.To(highScoreStamp.GetComponent<SpriteRenderer>(), 0.25f, new TweenParms().Delay(0.1f).Prop("color", new Color(1, 1, 1, 0)));
        }
    }

    private void OnScoreContainerDisappear() {
        scoreAndCoinContainer.gameObject.SetActive(false);
    }

    private void OnHideAnimationCompleted() {
        if (onTransactionCompleteAction != null)
            onTransactionCompleteAction();
    }

    /// <summary>
    /// Commits coins, best score and XP to saved data first, then plays the intro at once or after
    /// an interstitial.
    /// </summary>
    public override void OnPopupContentShowAnimStart(PopupContent.TransactionAnimAction onTransactionComplete) {
        base.OnPopupContentShowAnimStart(onTransactionComplete);
        UpdateUserData();

        if (!AdManager.Instance.ShouldShowAdInLocation(AdManager.AdLocation.GameOver, false)) {
            PlayShowAnimation(onTransactionComplete);
        }
        else {
            // Stored here because the ad close callback takes no arguments and must pass it to
            // PlayShowAnimation.
            onTransactionCompleteAction = onTransactionComplete;
            ShowInterstitialAfterTransactionAnim(popup.backgroundAppearTime);
        }
    }

    private void ShowInterstitialAfterTransactionAnim(float delay) {
        StartCoroutine(_ShowInterstitialAfterTransactionAnim(delay));
    }

    /// <summary>
    /// Waits for the popup background to finish appearing, measured in unscaled time, before
    /// showing the ad.
    /// </summary>
    private IEnumerator _ShowInterstitialAfterTransactionAnim(float delay) {
        yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));

        AdManager.Instance.ShowAdInLocation(AdManager.AdLocation.GameOver, OnInterstitialClosedAfterTransactionAnim);
    }

    private void OnInterstitialClosedAfterTransactionAnim() {
        PlayShowAnimation(onTransactionCompleteAction);
    }

    public override void OnPopupContentDisappearAnimStart(PopupContent.TransactionAnimAction onTransactionComplete) {
        base.OnPopupContentDisappearAnimStart(onTransactionComplete);
        HideAnimation(onTransactionComplete);
    }
    
    #endregion
    
    #region Transaction

    /// <summary>
    /// Runs once the intro has ended: reports the score, flags a level-up for later, and disables
    /// buttons until the level-up popup closes.
    /// </summary>
    private void OnTransactionAnimComplete() {
        int score = _gameController.score;
        int coinCount = _gameController.coinCount;
        
        SocialPlatformManager.Instance.ReportScore(score);
        
        if (_oldPlayerLevel < PlayerXpManager.Instance.playerLevel) {
            _willShowLevelUpPopup = true;
            SetInteractionEnabled(false);
        }

        DoNextAction();
    }

    /// <summary>
    /// Starts the first pending step; steps later call back in here when they finish. A score of
    /// zero skips the XP path, and zero coins skips the coin step. The delay reaches only the coin
    /// animation.
    /// </summary>
    private void DoNextAction(float delay = 0) {
        if (_gameController.score > 0 && !_isXpAnimPlayed) {
            SetScore(_gameController.score, true);
        }
        else if (_gameController.coinCount > 0 && !_isCoinAnimPlayed) {
            PlayCoinAnimation(delay);
        }
        else if (_willShowLevelUpPopup) {
            CheckIfPlayerLevelUp();
        }
        else if (NotificationManager.Instance.ShouldAskForNotificationPermission()) {
            NotificationManager.Instance.RegisterRemoteNotification();
        }
        else if (StoreReviewManager.ShouldRequestForReview()) {
            StoreReviewManager.RequestReview();
        }
    }

    /// <summary>
    /// The animated path counts the label up while the score bar fills; the bar's completion
    /// callback continues the chain. With a score of zero the bar isn't played, so
    /// OnScoreAnimationCompleted never fires from here.
    /// </summary>
    private void SetScore(int score, bool withAnimation) {
        if (!withAnimation) {
            // Set Values
            SetScoreLabel(score);
            
            // Start the score bar
            if (score > 0)
                scoreBar.Play();

            OnScoreAnimationCompleted();
        }
        else {
            // Scale Animation
            float duration = Mathf.Max(score / 1250f, 1);
            
            if (score > 0)
                scoreBar.Play(duration, OnScoreAnimationCompleted);

            // Step Animation
            HOTween.To(this, duration, new TweenParms().Prop("_scoreForAnim", score).Ease(EaseType.EaseOutSine).OnUpdate(OnUpdateScore));
        }
    }

    private void OnUpdateScore() {
        SetScoreLabel(_scoreForAnim);
    }

    private void SetScoreLabel(int score) {
        labelScore.text = score.ToString();
    }
    
    /// <summary>
    /// With a new high score, the stamp drops in from double size after 0.75s and XP follows once
    /// it lands; otherwise XP starts at once.
    /// </summary>
    private void OnScoreAnimationCompleted() {
        if (_willShowHighScoreStamp) {
            highScoreStamp.gameObject.SetActive(true);
            HOTween.From(highScoreStamp, 0.25f, new TweenParms().Delay(0.75f).OnStart(OnStampAnimStart).Prop("localScale", new Vector3(2, 2, 1)).Ease(EaseType.EaseInBack).OnComplete(OnStampAnimComplete));
            HOTween.From(highScoreStamp.GetComponent<SpriteRenderer>(), 0.25f, new TweenParms().Delay(0.75f).Prop("color", new Color(1, 1, 1, 0)));
        }
        else {
            PlayXpAnimation();
        }
    }

    /// <summary>
    /// Moves the confetti up to half the screen height in world units, then turns it on as the
    /// stamp starts falling.
    /// </summary>
    private void OnStampAnimStart() {
        Vector3 pos = particleConfetti.transform.position;
        pos.y = Device.orthoScreenHeight * 0.5f;
        particleConfetti.transform.position = pos;
        particleConfetti.SetActive(true);
    }
    
    private void OnStampAnimComplete() {
        popup.Shake(0.1f, 0.25f);
        SoundManager.Instance.Play(stampSound, 1);
        PlayXpAnimation();
    }
    
    /// <summary>
    /// Tints and enlarges the score label, then after 0.25s sends particles to the dashboard XP
    /// cell.
    /// </summary>
    private void PlayXpAnimation() {
        if (_isXpAnimPlayed)
            return;
        _isXpAnimPlaying = true;
        _isXpAnimPlayed = true;
        
        // Score animation
        HOTween.To(labelScore, 0.25f, new TweenParms().Prop("color", new Color(1, 230.0f / 255.0f, 94.0f / 255.0f)));
        HOTween.To(labelScore.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1)).Ease(EaseType.EaseOutSine));

        StartCoroutine(PlayXpAnimationParticle(0.25f));
    }
    
    private IEnumerator PlayXpAnimationParticle(float delay) {
        yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));

        // The particle object is parented to this content and starts at the score label, shifted
        // one unit on z, with the target shifted the same way.
        _scoreParticle = Instantiate(scoreParticlesPrefab).GetComponent<ParticleSystem>();
        Transform particleTrans = _scoreParticle.transform;
        particleTrans.parent = transform;
        Vector3 fromPos = labelScore.transform.position;
        fromPos.z--;
        particleTrans.position = fromPos;

        Vector3 toPos = Dashboard.Instance.playerXpCell.iconPosition;
        toPos.z--;
        
        HOTween.To(particleTrans, 0.5f, new TweenParms().Prop("position", toPos).Ease(EaseType.EaseInSine).OnComplete(OnXPAnimCompleted));
        SoundManager.Instance.Play(xpStarDustSound);
    }
    
    /// <summary>
    /// Stops the particles, restores the label, then starts the dashboard XP fill and the coin
    /// animation 0.15s later, so both run at the same time.
    /// </summary>
    private void OnXPAnimCompleted() {
        _scoreParticle.Stop();
        _scoreParticle = null;
				        
        // Score animation
        HOTween.To(labelScore, 0.25f, new TweenParms().Prop("color", new Color(1, 1, 1)));
        HOTween.To(labelScore.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutSine));

        DashboardPlayerXpCell xpCell = Dashboard.Instance.playerXpCell;
        xpCell.Glow();
        
        StartCoroutine(PlayDashboardXpAnimation(0.15f));
        PlayCoinAnimation(0.15f);
    }

    private IEnumerator PlayDashboardXpAnimation(float delay) {
        yield return StartCoroutine(Utils.WaitForSecondsIgnoreTimeScale(delay));
        
        PlayerXpManager xpManager = PlayerXpManager.Instance;
        // Fills the dashboard cell to the already-updated level and progress;
        // OnXpAnimationComplete fires when it finishes.
        Dashboard.Instance.playerXpCell.SetPlayerXp(xpManager.playerLevel, xpManager.xpPercentForNextLevel, true, OnXpAnimationComplete);
    }
    
    /// <summary>
    /// Whichever of the XP and coin animations finishes last calls DoNextAction. If no coin
    /// animation started, its flag stays false and XP moves on alone.
    /// </summary>
    private void OnXpAnimationComplete() {
        _isXpAnimPlaying = false;

        if (!_isCoinAnimPlaying) {
            DoNextAction(0);
        }
    }

    /// <summary>
    /// From a start delay d: label highlight at d, coin particles at d + 0.25, highlight removed at
    /// d + 0.5, doubler button at d + 0.55. After XP, d = 0.15 gives 0.15, 0.4, 0.65 and 0.7s.
    /// </summary>
    private void PlayCoinAnimation(float delay) {
        if (_isCoinAnimPlayed)
            return;
        
        int coinCount = _gameController.coinCount;
        if (coinCount <= 0)
            return;
        
        _isCoinAnimPlaying = true;
        _isCoinAnimPlayed = true;
        
        // Coin Label Animation
        PlayCoinAttentionAnimation(delay);
        
        // Particle animation
        PlayCoinEarnAnimation(coinCount, delay + 0.25f, OnCoinAnimComplete);

        StopCoinAttentionAnimation(delay + 0.5f);
        ShowCoinDoublerButton(delay + 0.55f);
    }
    
    private void SetCoinCount(int count, bool withAnimation = false) {
        if (!withAnimation) {
            _SetCoinCount(count);
        }
        else {
            HOTween.To(this, 0.5f, new TweenParms().Prop("_coinForAnim", count).Ease(EaseType.EaseOutSine).OnUpdate(OnCoinLabelUpdate));
        }
    }

    private void OnCoinLabelUpdate() {
        _SetCoinCount(_coinForAnim);
    }
    
    /// <summary>
    /// Centres label and icon as one group on the container origin. Example: text width 1.0 and
    /// icon 0.5 give a width of 1.5, label x = -0.75 + 0.5 = -0.25 and icon x = 0.75 - 0.25 = 0.5,
    /// so the two spans meet at 0.25.
    /// </summary>
    private void _SetCoinCount(int count) {
        _coinForAnim = count;
        
        labelCoinCount.text = count.ToString();
        
        // Gap between text and icon; at zero the two touch.
        float space = 0;
        
        float textWidth = Utils.GetTextWidth(labelCoinCount);
        float iconSize = spriteRendererCoinIcon.sprite.bounds.size.x;
        
        float width = textWidth + iconSize + space;

        Transform t = labelCoinCount.transform;
        Vector3 p = t.localPosition;
        p.x = -width * 0.5f + (textWidth) * 0.5f;
        t.localPosition = p;
        
        t = spriteRendererCoinIcon.transform;
        p = t.localPosition;
        p.x = width * 0.5f - (iconSize) * 0.5f;
        t.localPosition = p;
    }
    
    private void OnCoinAnimComplete() {
        _isCoinAnimPlaying = false;

        if (!_isXpAnimPlaying) {
            DoNextAction(0);
        }
    }
    
    private void PlayCoinAttentionAnimation(float delay = 0) {
        HOTween.To(labelCoinCount, 0.25f, new TweenParms().Delay(delay).Prop("color", new Color(1, 230.0f / 255.0f, 94.0f / 255.0f)).Ease(EaseType.EaseOutSine));
        HOTween.To(coinContainer, 0.25f, new TweenParms().Delay(delay).Prop("localScale", new Vector3(1.3f, 1.3f, 1)).Ease(EaseType.EaseOutSine));
    }
    
    private void StopCoinAttentionAnimation(float delay = 0) {
        HOTween.To(labelCoinCount, 0.25f, new TweenParms().Delay(delay).Prop("color", new Color(1, 1, 1)).Ease(EaseType.EaseOutSine));
        HOTween.To(coinContainer, 0.25f, new TweenParms().Delay(delay).Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutSine));
    }
    
    private void PlayCoinEarnAnimation(int coinCount, float delay, CoinEarnAnimation.AnimationAction onComplete) {
        CoinEarnAnimation anim = Instantiate(coinEarnAnimationPrefab).GetComponent<CoinEarnAnimation>();
        anim.transform.parent = transform;
        anim.Init(coinCount, spriteRendererCoinIcon.transform.position, delay, onComplete);
    }
    
    private void ShowCoinDoublerButton(float delay) {
        HOTween.To(buttonCoinDoubler.transform, 0.25f, new TweenParms().Delay(delay).Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack, 2));
        // Starts without delay and repeats forever as a yoyo, nudging the button 0.075 units left
        // and back every 1.5s.
        HOTween.To(buttonCoinDoubler.transform, 1.5f, new TweenParms().Prop("localPosition", buttonCoinDoubler.transform.localPosition + new Vector3(-0.075f, 0, 0)).Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.Yoyo));
    }

    /// <summary>
    /// Uses the level and reward read now, after this round's XP was applied, and clears the flag
    /// so the next DoNextAction moves on.
    /// </summary>
    private void CheckIfPlayerLevelUp() {
        if (_willShowLevelUpPopup) {
            PlayerXpManager xpManager = PlayerXpManager.Instance;
            ShowLevelUpPopup(xpManager.playerLevel, xpManager.Reward(xpManager.playerLevel));
        }

        _willShowLevelUpPopup = false;
    }
    
    /// <summary>
    /// Deactivates the button before it shrinks so it can't be tapped again, then disables the
    /// object once it reaches zero scale.
    /// </summary>
    private void HideCoinDoublerButton(float delay) {
        buttonCoinDoubler.isActive = false;
        HOTween.To(buttonCoinDoubler.transform, 0.35f, new TweenParms().Delay(delay).Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack, 2).OnComplete(OnCoinDoublerHideAnimComplete));
    }
    
    private void OnCoinDoublerHideAnimComplete() {
        buttonCoinDoubler.gameObject.SetActive(false);
    }

    #endregion
    
    #region Rewarded Video

    private void ShowDoubleCoinVideo() {
        _isRewardedVideoPlaying = true;
        AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.DoubleCoin, OnDoubleCoinVideoComplete);
    }
    
    /// <summary>
    /// Buttons stay locked until OnDoubleCoinVideoComplete, which re-enables them for any video
    /// status.
    /// </summary>
    private void OnRewardedVideoStart() {
        if (_isRewardedVideoPlaying) {
            SetInteractionEnabled(false);
        }
    }

    /// <summary>
    /// On a finished video with coins, the label counts from its shown value to twice the round
    /// total. The round total is added to hard coins again, since UpdateUserData already added it
    /// once, and the doubler is removed.
    /// </summary>
    private void OnDoubleCoinVideoComplete(AdManager.RewardedVideoStatus status) {
        _isRewardedVideoPlaying = false;
        SetInteractionEnabled(true);

        if (status == AdManager.RewardedVideoStatus.Finished) {
            int coinCount = _gameController.coinCount;
            if (coinCount > 0) {
                SetCoinCount(2 * coinCount, true);

                PlayCoinAttentionAnimation();
                PlayCoinEarnAnimation(coinCount, 0.5f, OnCoinDoubleAnimationComplete);
                HideCoinDoublerButton(0);
            
                UserData userData = DataManager.Instance.userData;
                userData.SetHardCoin(userData.hardCoin + coinCount);
            }
        }
    }

    private void OnCoinDoubleAnimationComplete() {
        StopCoinAttentionAnimation();
    }
    
    #endregion
    
    #region Buttons
    
    /// <summary>
    /// Resets the controller, then closes this popup with a close callback on the controller's
    /// object named "RestartGame".
    /// </summary>
    private void RestartGame() {
        _gameController.ResetGame();
        popup.SetCloseCallBack(_gameController.gameObject, "RestartGame");
        popup.Close();
    }

    /// <summary>
    /// Dispatches on the button's name string; names not listed are ignored.
    /// </summary>
    private void On_ButtonUp(Button button) {
        string buttonName = button.buttonName;

        switch (buttonName) {
            case "Play":
                RestartGame();
                break;
            
            case "NoAds":
                ShowStorePopup(StoreContent.TAB_COINS);
                break;
            
            case "Leaderboard":
                SocialPlatformManager.Instance.ShowLeaderboard();
                break;
            
            case "Store":
                ShowStorePopup(StoreContent.TAB_SLASHES);
                break;
            
            case "DoubleCoin":
                ShowDoubleCoinVideo();
                break;
        }
    }
    
    /// <summary>
    /// Records the lock state as well as applying it, so OnButtonStatusChanged can't re-enable
    /// buttons while locked.
    /// </summary>
    private void SetInteractionEnabled(bool enabled) {
        _isInteractionEnabled = enabled;
        SetButtonStatus(enabled);
    }

    private void SetButtonStatus(bool status) {
        buttonPlay.isActive = buttonCoinDoubler.isActive = buttonNoAds.isActive = buttonLeaderboard.isActive = buttonStore.isActive = status;
    }

    /// <summary>
    /// Popup-driven status changes apply only when this content hasn't locked its buttons itself.
    /// </summary>
    public override void OnButtonStatusChanged(bool enabled) {
        if (_isInteractionEnabled)
            SetButtonStatus(enabled);
    }

    #endregion
    
    #region Events

    /// <summary>
    /// Saves the round's results once at show time: coins, best score if beaten, and XP. The level
    /// is captured just before XP is applied.
    /// </summary>
    private void UpdateUserData() {
        UserData userData = DataManager.Instance.userData;
        int coinCount = _gameController.coinCount;
        int gainedScore = _gameController.score;

        userData.SetHardCoin(userData.hardCoin + coinCount, false);

        if (gainedScore > userData.playerBestScore)
            userData.SetPlayerBestScore(gainedScore, false);

        PlayerXpManager xpManager = PlayerXpManager.Instance;
        _oldPlayerLevel = xpManager.playerLevel;
        xpManager.PlayerGetScore(gainedScore, false);

        userData.Save();
    }
    
    /// <summary>
    /// Opens the store on the given tab with "GameOverPopup" passed to PopupManager.CreateStore.
    /// </summary>
    private void ShowStorePopup(string selectedTab = null) {
        Popup popup = PopupManager.CreateStore("GameOverPopup", selectedTab);
        popup.Show();
    }

    private void ShowLevelUpPopup(long playerLevel, int coinReward) {
        Popup popup = PopupManager.CreatePlayerLevelUpPopup(playerLevel, coinReward);
        // Names this object's OnLevelUpPopupClosed as the close callback, which unlocks the
        // buttons and resumes the chain.
        popup.SetCloseCallBack(gameObject, "OnLevelUpPopupClosed");
        popup.Show(true,true);
    }
    
    private void OnLevelUpPopupClosed() {
        SetInteractionEnabled(true);
        DoNextAction();
    }
    
    private void OnNewPopupVisible(Popup popup) {
        _isWheelAnimEnabled = false;
    }

    private void OnNewPopupInvisible(Popup popup) {
        _isWheelAnimEnabled = true;
    }
    
    #endregion
    
    #region System
    
    /// <summary>
    /// The back button restarts like Play, but only when buttons aren't locked.
    /// </summary>
    public override void OnPhysicalBackButtonPressed() {
        if (_isInteractionEnabled)
            RestartGame();
    }
    
    #endregion
    
    #region Registrer Events

    /// <summary>
    /// Subscribes while enabled; OnDisable and OnDestroy both unsubscribe, and removing a handler
    /// that isn't attached leaves a C# event unchanged.
    /// </summary>
    private void OnEnable() {
        EventManager.OnPopupVisible += OnNewPopupVisible;
        EventManager.OnPopupInvisible += OnNewPopupInvisible;
        AdManager.OnRewardedVideoStart += OnRewardedVideoStart;
    }

    private void OnDisable() {
        UnregisterEvents();
    }

    private void OnDestroy() {
        UnregisterEvents();
    }

    private void UnregisterEvents() {
        EventManager.OnPopupVisible -= OnNewPopupVisible;
        EventManager.OnPopupInvisible -= OnNewPopupInvisible;
        AdManager.OnRewardedVideoStart -= OnRewardedVideoStart;
    }

    #endregion
}
