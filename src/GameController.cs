/*
 * Runs one play session of a slicing game. Awake and Start set up cameras, theme assets and the
 * stage; Update does nothing until _StartGame moves the status out of Initializing. While Playing,
 * Update scrolls formations, spawns new ones from FormationController and tests the latest touch
 * segment against hazards. EasyTouch callbacks feed HandleTouch, which passes each shape a segment
 * in shape space; CheckSlices collects outline crossings, and SliceShape with CreateSlices cuts
 * the shape, throws the removed piece and its objects, and adds score. Damage, shields, save-me,
 * game over, pause and reset share one status field, a pause retain count and SetGameSpeed, which
 * scales Unity's timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using iSlash;
using UnityEngine;

/// <summary>
/// Owns the session state and the live lists of shapes, flamethrowers and electric pods. The static
/// cameras below are assigned in Awake and set back to null in OnDestroy, so other code can read
/// them only while this component exists.
/// </summary>
public class GameController : MonoBehaviour
{
    #region Class fields

    // Layers

    [System.NonSerialized]
    // The camera that looks game objects from ortographic camera
    public static Camera cameraOrthographic;

    /// <summary>
    /// Assigned in Awake from the first camera in Camera.allCameras tagged PerspectiveCamera, and
    /// null when none carries the tag. SetStage, ScreenToWorldPoint and CreateSlices read it, so
    /// the scene needs such a camera before InitGame runs.
    /// </summary>
    [System.NonSerialized]
    // The camera that looks game objects from perspective camera
    public static Camera cameraPerspective;

    // Game

    // Game status
    private GameStatus _status = GameStatus.Initializing;

    // Asset manager
    private DataManager _dataManager;
    /// <summary>
    /// Source of the prefabs this class instantiates by name: hit, damage and high score
    /// animations, the flamethrower, removal smoke and the buddha warning.
    /// </summary>
    private AssetManager _assetManager;

    // Slash Sounds Helper
    private SlashSoundHelper _slashSoundHelper;

    // My touch class that gives us easy gestures
    private EasyTouch _easyTouch;

    // The controller that creates bottle level items
    private FormationController _formationController;

    // The main slash weapon - Type
    private SlashType _slashType;

    // Background object
    private GameBackground _bg;

    // If game is paused
    private bool _isPaused;

    // Game Pause Count - It's used for cancel pause call if both an ad and
    // low level android back button pause the game
    private int _pauseRetainCount;

    // Game - Id of the last created formation
    private int _currentFormationId = 0;

    // Game - Last created formations right open area - using for calculating the next one
    private float _lastCreatedFormationMeters = 0;

    // Game - Meter value
    private float _meters;

    // Game - Max meters reached. Using for decide what dificulty will be used
    // for created formations
    private float _maxReachedMeters;

    // Game - Index of the last created shape
    private int _shapeIndex;

    // Game - Score of the game
    private float _score;

    // Game damage count;
    private int _damageCount;

    // Game coin count
    private int _coinCount;

    // Game - Is highs score achived in the current game - it's used for high
    // score animation
    private bool _isHighScoreAchieved;

    // Game - Last High score - it's used for high score animation
    private long _lastHighScore;

    // Game - How much time passed game passed
    private float _playTime = 0f;

    // Game - addtional speed for formations the default value is 0, raised
    // with formationAccelerationSpeed variable
    private float _formationAdditionalSpeed;

    // SaveMe - how many times showed in the current play session
    private int saveMeShowCountInTheSameSession;

    // Power up times - it's used for prevent abusing with shile when user use one shield
    // power up, after using it, in ortherwise the same durations, next shift impact will not use power up count.
    private float lastShieldUseTime = 0;

    // Object was hit - damage
    private float lastDamageTime;

    // Game - last slice force - using for last slice form emitter
    private Vector3 _lastSliceForce;

    // Game - last slice torque - using for last slice form emitter
    private Vector3 _lastSliceTorque;

    // Game - default shape Z value - using for choice particles color
    private float _defaultShapeZ;

    // Game - speed - using for slow down effect
    private float _gameSpeed;

    // Game - last speed value, before the game is stopped or paused
    private float oldGameSpeed;

    // Game - camera fade effect
    private CameraFade _cameraFade;

    // Shape - texture of the boundaryShapes
    Texture2D boundaryShapeTexture;

    // A value which holds iPhone gravity
    private float ax = 0f;

    // Tutorial 
    private bool _isTutorialEnabled;

    // Stars that will be sliced with the current slice
    private List<Star> tmpStarsToSlice;

    // Debug - level number typed on the debug panel
    private string testFormationInput;

    // Debug - info about the last sliced shape
    private string debugTextForShape;

    // Touch cameras of EasyTouch before a popup layer changes them
    private List<ECamera> defaultTouchCameras = new List<ECamera>(3);

    // Slice planes - reused on each slice
    private Plane[] tmpSlicePlanes = new Plane[1];

    // Intersection lists - reused on each touch move
    private List<IntersectionPoint> intersections = new List<IntersectionPoint>(25);
    /// <summary>
    /// Scratch list for the raw last-to-current segment. UpdateIntersections fills it through
    /// GetSegmentIntersectionPoints, copies it into intersections and clears it, so it is empty
    /// between calls.
    /// </summary>
    private List<IntersectionPoint> intersections1 = new List<IntersectionPoint>(10);
    /// <summary>
    /// Scratch list for the segment from a shape's stored lastIntersection to the current point; it
    /// is cleared once its entries are filtered into intersections.
    /// </summary>
    private List<IntersectionPoint> intersections2 = new List<IntersectionPoint>(10);

    #endregion

    #region Unity editor fields

    /// <summary>
    /// When true, shapes and flamethrowers created afterwards get isDebugMode set; electric pods
    /// are not flagged.
    /// </summary>
    [Header("Settings")]
    public bool _isDebugMode = false;
    /// <summary>
    /// Meter value where the first formation may start. Awake and ResetGame copy it into
    /// _lastCreatedFormationMeters, so a change takes effect at the next reset.
    /// </summary>
    [Space(5)]
    public float firstFormationOffset;
    /// <summary>
    /// Read by AddFormationToQueue in wave mode only while _currentFormationId is still 0, in place
    /// of spaceBetweenFormations.
    /// </summary>
    public float formationCreateOffset;

    #endregion

    #region Linked Objects

    /// <summary>
    /// Wrapped by SlashSoundHelper in Awake, so it has to be assigned in the inspector before the
    /// scene starts; it is also played directly for coins, damage and iron hits.
    /// </summary>
    [Header("Linked Objects")]
    public GameSoundManager soundManager;
    /// <summary>
    /// Ticked from Update while the status is Playing and no tutorial runs. LoadSettings and the
    /// debug panel overwrite its bonus timing and speed fields.
    /// </summary>
    public BonusController bonusCtrl;
    /// <summary>
    /// Its shieldCount is checked in PlayerHadDamage, and its impermanent timers are stopped in
    /// GameOver and ShowGameOverScreens.
    /// </summary>
    public PowerUpController powerUpController;
    /// <summary>
    /// Only visiblePopupCount is read, so OnApplicationPause does not put a pause popup over one
    /// already showing.
    /// </summary>
    public PopupController popupController;
    /// <summary>
    /// Decides whether a tutorial starts and, while _isTutorialEnabled is set, whether a cut is
    /// accepted through IsCorrectSlice.
    /// </summary>
    public TutorialManager tutorialManager;
    /// <summary>
    /// Initialized in Awake with _slashType; CreateSlices asks it to draw the slash ray.
    /// </summary>
    public SlashLineController slashLineCtrl;
    /// <summary>
    /// Drawn on touch start and move; hidden on touch up, on cancelled or interrupted slices and
    /// whenever interactions are turned off.
    /// </summary>
    public SlashTrail slashTrail;
    public ParticleSystem slashParticles;
    [Space(5)]
    public Transform fxContainer;
    /// <summary>
    /// Receives score, coin and damage values and the debug text rebuilt in UpdateFormations.
    /// </summary>
    public GameHUD gameHud;
    /// <summary>
    /// Parent transform for the container object of each new shape.
    /// </summary>
    public Transform shapeContanier;
    /// <summary>
    /// Passed to flamethrowers and electric pods in their Init calls.
    /// </summary>
    public Transform otherObjectsContanier;
    /// <summary>
    /// Placed in SetStage, panned by the accelerometer, inflated on start and after save-me, popped
    /// when a shape reaches it.
    /// </summary>
    public Balloon balloon;

    #endregion

    #region Constants

    // Fixed delta time - default: 0.016f (16 mikros)
    private const float ORIGINAL_FIXED_DELTA = 0.016f;
    // Time scale - default: 1f
    private const float ORIGINAL_TIME_SCALE = 1f;
    // Define how much time slice option will be valid after the touch down
    private const float sliceTimeOutDuration = 1f;
    // Define how much time shield usage will be invalid after camera fade start
    // after a shield usage
    private const float safeTimeAfterShieldUsage = 0.5f;
    // Define how much time damage will be invalid after camera
    // fade start after a damage occured
    private const float safeTimeAfterDamage = 1f;

    #endregion

    #region Properties

    /// <summary>
    /// The float score is truncated toward zero, so 149.9 reads as 149; SetScore sends the HUD the
    /// same truncated value.
    /// </summary>
    public int score
    {
        get
        {
            return (int)_score;
        }
    }

    /// <summary>
    /// Grows in UpdateFormations by the downward speed times the scaled frame delta, and goes back
    /// to 0 in ResetGame.
    /// </summary>
    public float meters
    {
        get
        {
            return _meters;
        }
    }

    /// <summary>
    /// Raised by one in OnCoinBonusCaughtAnimDidFinish, after the catch animation ends rather than
    /// when the coin is touched.
    /// </summary>
    public int coinCount
    {
        get { return _coinCount; }
    }

    /// <summary>
    /// Counts hits that got past the grace windows and found no shield; HasEnoughLife compares it
    /// with _damageCountForGameOver.
    /// </summary>
    public int damageCount
    {
        get { return _damageCount; }
    }

    public CameraFade cameraFade
    {
        get { return _cameraFade; }
    }

    /// <summary>
    /// Hands out the live list, so a caller that adds or removes entries changes the controller's
    /// own state; during a loop over it, MarkAsDetached defers removal instead.
    /// </summary>
    public List<BoundaryShape> boundaryShapes
    {
        get { return _boundaryShapes; }
    }

    public List<Flamethrower> flamethrowers
    {
        get { return _flamethrowers; }
    }

    /// <summary>
    /// The same list that AddElectricPod, RemoveElectricPod and DetachObject change.
    /// </summary>
    public List<ElectricPod> electricPods
    {
        get { return _electricPods; }
    }

    /// <summary>
    /// Force of the strongest cut in the last SliceShape call that cut anything; zero after
    /// ResetGame.
    /// </summary>
    public Vector3 lastSliceForce
    {
        get { return _lastSliceForce; }
    }

    public Vector3 lastSliceTorque
    {
        get { return _lastSliceTorque; }
    }

    /// <summary>
    /// The lowest frontZ reported by a created shape, starting from 0, so it stays 0 unless some
    /// shape reports a negative frontZ.
    /// </summary>
    public float defaultShapeZ
    {
        get { return _defaultShapeZ; }
    }

    /// <summary>
    /// The setter goes through SetGameSpeed, which rescales Unity time. SetGameSpeed(float, float)
    /// tweens this property by its name string, so renaming it breaks timed speed changes.
    /// </summary>
    public float gameSpeed
    {
        get { return _gameSpeed; }
        set { SetGameSpeed(value); }
    }

    /// <summary>
    /// Set on each UpdateFormations call to (0, -speed, 0); it reads zero until the first playing
    /// frame.
    /// </summary>
    public Vector3 formationVelocity
    {
        get { return _formationVelocity; }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Finds cameras, takes the singletons and builds the helpers, then turns interaction off so no
    /// slice can begin before StartGame enables it.
    /// </summary>
    private void Awake()
    {
        _status = GameStatus.Initializing;

        /* OrtographicCamera */
        foreach (var obj in Camera.allCameras)
        {
            // The first tagged camera wins; the break ignores later matches.
            if (obj.CompareTag("PerspectiveCamera"))
            {
                cameraPerspective = obj;
                break;
            }
        }
        // The main camera serves as the orthographic camera and as the owner of the CameraFade
        // read just below.
        cameraOrthographic = Camera.main;

        _dataManager = DataManager.Instance;
        _assetManager = AssetManager.Instance;
        _cameraFade = Camera.main.GetComponent<CameraFade>();
        _slashSoundHelper = new SlashSoundHelper(soundManager);

        /* Formations Controller */
        _formationController = new FormationController(Level.mainLevelKey);

        /* Easy Touch */
        _easyTouch = (EasyTouch)FindObjectOfType(typeof(EasyTouch));
        // Copies the configured touch cameras so OnPopupLayerInvisible can put them back after
        // OnPopupLayerVisible leaves only the main camera.
        foreach (var cam in _easyTouch.touchCameras)
            defaultTouchCameras.Add(cam);

        /* Init Game */
        _lastCreatedFormationMeters = firstFormationOffset;
        // Replaces the field's default of 1; SetStage passes it to the HUD, and HasEnoughLife uses
        // it as the life limit.
        _damageCountForGameOver = _dataManager.basicSettings.damageCountForGameOver;
        // Seeded from saved user data, so GetFormation receives the best distance ever reached and
        // not only this run's; GameOver writes it back when it grew.
        _maxReachedMeters = _dataManager.userData.maxReachedMeters;

        /* Init slash line*/
        slashLineCtrl.Init(_slashType);

        /* tmp stars to slice */
        tmpStarsToSlice = new List<Star>(10);

        // _gameSpeed starts at 0, so this call gets past the equality check and sets timeScale to
        // 1 and fixedDeltaTime to 0.016.
        SetGameSpeed(1);
        SetInteractionEnabled(false);

        // Must come after FormationController is created, because a stored debug setting can write
        // its isFormationWaveEnabled flag.
        LoadSettings();

        // If game inited by main menu's current theme is ready, otherwise
        // MainMenuController will override theme
        if (IsGameInitedByMainMenu() && !ThemeManager.Instance.isCurrentThemeReady)
        {
            // Starts an asynchronous load that also includes the full balloon sprite;
            // OnGameAssetLoadComplete then runs InitGame.
            LoadThemeData(true, true);
        }
    }

    /// <summary>
    /// Three cases. If the theme is ready, the game is set up now. If the scene was opened
    /// directly, the theme loads synchronously. If it came from the menu with a load pending,
    /// nothing happens here and the load callback finishes setup.
    /// </summary>
    private void Start()
    {
        // If game is initing by main menu, main menu already prepared current
        // theme
        if (ThemeManager.Instance.isCurrentThemeReady)
        {
            // The texture must be cached before InitGame so shapes created later pick it up in
            // AddShape.
            UpdateShapeTexture();
            InitGame();
        }
        else if (!IsGameInitedByMainMenu())
        {
            // Synchronous load; its completion callback runs the same UpdateShapeTexture and
            // InitGame pair.
            LoadThemeData(false, false);
        }
    }

    /// <summary>
    /// Both callers route completion to OnGameAssetLoadComplete, which ends in InitGame.
    /// </summary>
    private void LoadThemeData(bool async, bool loadBalloonFullSprite)
    {
        ThemeManager.Instance.currentThemeData.LoadGameAssets(async, loadBalloonFullSprite, OnGameAssetLoadComplete);
    }

    /// <summary>
    /// Builds the stage and starts play at once only when the scene was opened directly; from the
    /// main menu, StartGame waits for the balloon appear animation.
    /// </summary>
    private void InitGame()
    {
        SetStage();

        if (!IsGameInitedByMainMenu())
        {
            // Half a second of unscaled delay, with interactions enabled from the start.
            StartGame(0.5f, true);
        }

        /* Game is ready */
        EventManager.GameReady();
    }

    #endregion

    #region Game Loop

    /// <summary>
    /// Returns while paused or Initializing. In the other statuses the accelerometer is read;
    /// formations, bonuses, play time and hazard checks advance only while Playing without a
    /// tutorial.
    /// </summary>
    void Update()
    {
        // If game is paused get out
        if (_isPaused || _status == GameStatus.Initializing)
        {
            return;
        }

        // Time.deltaTime is scaled by timeScale, so SetGameSpeed slows formations, play time and
        // bonuses together, and at speed 0 they stop.
        var deltaTime = Time.deltaTime;

        UpdateAccelerometer();

        if (_status == GameStatus.Playing && !_isTutorialEnabled)
        {
            bonusCtrl.UpdateWithDelta(deltaTime);
            // Formations move and spawn before collisions are checked, so hazards are tested at
            // this frame's positions.
            UpdateFormations(deltaTime);
            UpdatePlayTime(deltaTime);
            // Uses the segment stored by the last touch event, so a resting finger can still be
            // hit by a hazard moving into it.
            UpdateCollisions();
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// A non-null referer from SceneController means another scene opened this one.
    /// </summary>
    private bool IsGameInitedByMainMenu()
    {
        return SceneController.GetSceneReferer() != null;
    }

    /// <summary>
    /// The success flag is not read; InitGame runs after any completion.
    /// </summary>
    private void OnGameAssetLoadComplete(bool success)
    {
        UpdateShapeTexture();
        InitGame();
    }

    /// <summary>
    /// A theme change during a session re-textures existing shapes and swaps the background content
    /// without resetting play.
    /// </summary>
    private void OnThemeAssetsReady(string themeName)
    {
        UpdateShapeTexture();
        InitGameBackground();
    }

    #endregion

    #region Game stage

    /// <summary>
    /// Needs cameraPerspective and the HUD; places the balloon near the bottom edge of the
    /// perspective view.
    /// </summary>
    private void SetStage()
    {
        gameHud.Init(this, _damageCountForGameOver);
        InitGameBackground();

        /* Balloon */
        var balloonPos = cameraPerspective.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, 0f, 10f));
        // Lifts the balloon by 0.28 divided by contentScale to the power 1.25: with contentScale 2
        // that is 0.28 / 2.378 ≈ 0.118 world units.
        balloonPos.y += 0.28f / Mathf.Pow(Device.contentScale, 1.25f);
        balloonPos.z = -0.1f;
        balloon.Init(this, balloonPos);

        // On a menu launch the balloon is hidden here; PlayBaloonShowAnim and
        // OnBalloonAppearAnimComplete bring it back.
        if (IsGameInitedByMainMenu())
        {
            // hide the balloon thats be visible with previous scene (menu)
            // it will be shown when menu -> game transition begin or finished
            balloon.Hide();
        }
    }

    #endregion

    #region Main menu transition

    /// <summary>
    /// HOTween.From animates this object from scale (0.7, 0.7, 1) to its current scale over the
    /// menu's transition time; the balloon animation starts 0.75 s in.
    /// </summary>
    private void OnMainMenuTransitionStart()
    {
        HOTween.From(transform, MainMenuController.TRANSACTION_TIME_TO_GAME, new TweenParms().
            Prop("localScale", new Vector3(0.7f, 0.7f, 1f)).
            Ease(EaseType.EaseOutSine).
            OnComplete(OnMainMenuTransitionComplete));

        PlayBaloonShowAnim(0.75f);
    }

    private void OnMainMenuTransitionComplete()
    {

    }

    // Play baloon show up animation
    private void PlayBaloonShowAnim(float delay)
    {
        // Looked up by name. When the prefab is missing nothing plays, and
        // OnBalloonAppearAnimComplete, which calls StartGame, is not reached from here.
        GameObject baloonAppearAnim = _assetManager.GetGameObject("Balloon Appear Animation");

        if (baloonAppearAnim != null)
        {
            BalloonAppearAnimation anim = Instantiate(baloonAppearAnim).GetComponent<BalloonAppearAnimation>();
            anim.Play(delay, OnBalloonAppearAnimComplete);
        }
    }

    /// <summary>
    /// Ends the menu entry sequence: shows the balloon and starts play, holding interaction back
    /// when the tutorial is about to run.
    /// </summary>
    private void OnBalloonAppearAnimComplete()
    {
        balloon.ShowUpFromBottom();

        // A player who has not seen the how-to-play flow gets StartGame with interaction off and
        // the slash tutorial popup half a second later.
        bool gameTutorialWillShow = !_dataManager.userData.didSeeHowToPlay;
        StartGame(0.2f, !gameTutorialWillShow);

        if (gameTutorialWillShow)
        {
            ShowSlashTutorial(0.5f);
        }
    }

    #endregion

    #region Theme

    /// <summary>
    /// Builds the background holder once; later calls destroy its child named Content before
    /// SetContent. Nothing happens when the theme has no game_bg asset.
    /// </summary>
    private void InitGameBackground()
    {
        GameObject bgContent = (GameObject)ThemeManager.Instance.currentThemeData.GameAsset("game_bg");
        if (bgContent != null)
        {
            if (_bg == null)
            {
                var bgGameObject = new GameObject("Bg");
                bgGameObject.transform.parent = transform;
                // Same layer as the shapes, so the background renders with the 3D content.
                bgGameObject.layer = LayerMask.NameToLayer(iSlash.Config.layerName3D);
                _bg = bgGameObject.AddComponent<GameBackground>();
                // The background sits at z 0.5.
                _bg.Init(new Vector3(0, 0, 0.5f));
            }
            else
            {
                // reset bg layer
                var bgContainerTransform = _bg.transform.Find("Content");
                if (bgContainerTransform != null)
                {
                    Destroy(bgContainerTransform.gameObject);
                }
            }

            _bg.SetContent(bgContent);
        }
    }

    /// <summary>
    /// Caches the theme texture for future shapes and applies it to the shapes that already exist.
    /// </summary>
    private void UpdateShapeTexture()
    {
        boundaryShapeTexture = (Texture2D)ThemeManager.Instance.currentThemeData.GameAsset("shape_texture");

        foreach (BoundaryShape boundaryShape in boundaryShapes)
        {
            boundaryShape.ChangeTexture(boundaryShapeTexture);
        }
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// _isTutorialEnabled is set before the delay, so Update already holds formations and bonuses
    /// while the popup is pending.
    /// </summary>
    private void ShowSlashTutorial(float delay)
    {
        _isTutorialEnabled = true;
        StartCoroutine(_ShowSlashTutorial(delay));
    }

    private IEnumerator _ShowSlashTutorial(float delay)
    {
        // Because game can be paused this time, so WaitForSecondsIgnoreTimeScale used
        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

        // Page index 2 of the how-to-play popup. The close callback is found by method name, so
        // OnSlashTutorialPopupClose must keep that name.
        var popup = PopupManager.CreateHowToPlayPopup(this, 2);
        popup.SetCloseCallBack(gameObject, "OnSlashTutorialPopupClose");
        popup.Show();
    }

    /// <summary>
    /// If TutorialManager accepts the slash tutorial, the first main level is placed above the
    /// screen and tweened down; otherwise the flow goes on to the balloon tutorial popup.
    /// </summary>
    private void OnSlashTutorialPopupClose()
    {
        bool tutorialStarted = tutorialManager.SetTutorial(Tutorial.TUTORIAL_SLASH);
        if (tutorialStarted)
        {
            // add tutorial shape
            AddFormation(_dataManager.GetLevels(Level.mainLevelKey)[0], new Vector3(0, 3, 0));
            // Index 0 is the shape AddFormation just added, as long as the list was empty before;
            // it slides from y 3 to y 1 over 3.5 s.
            HOTween.To(_boundaryShapes[0].transform, 3.5f,
                new TweenParms().Prop("position", new Vector3(0f, 1f, 0f)).
                Ease(EaseType.EaseOutSine).
                OnComplete(OnTutorialShapeReady));

            // disable interation while tutorial shape is falling
            SetInteractionEnabled(false);
        }
        else
        {
            ShowBalloonTutorialPopup(0f);
        }
    }

    /// <summary>
    /// Runs when the tween ends, so touch comes back once the tutorial shape has stopped.
    /// </summary>
    private void OnTutorialShapeReady()
    {
        SetInteractionEnabled(true);
        _isTutorialEnabled = true;
        tutorialManager.StartTutorial();
    }

    /// <summary>
    /// Touch stays off while the bonus-touch tutorial runs and comes back in OnTutorialComplete.
    /// </summary>
    private void OnTutorialStart(string name)
    {
        if (name == Tutorial.TUTORIAL_BONUS_TOUCH)
        {
            SetInteractionEnabled(false);
        }
    }

    private void OnTutorialComplete(string name)
    {
        // Clears slice state and sets _waitUntilTouchUpToSlice, so a finger still pressed must
        // lift before it can cut again.
        SliceInterrupted(true);

        if (name == Tutorial.TUTORIAL_SLASH)
        {
            // Kick shape piece and open how to play popup
            if (_boundaryShapes.Count > 0)
            {
                // Throws the tutorial shape off with x force 1..2.5, y force 5..7 and torque 3..10
                // on x and y.
                boundaryShapes[0].Kick(new Vector3(UnityEngine.Random.Range(1f, 2.5f), UnityEngine.Random.Range(5f, 7f), 0),
                                       new Vector3(UnityEngine.Random.RandomRange(3f, 10f), UnityEngine.Random.RandomRange(3f, 10f), 0));
            }
            // The balloon tutorial popup follows two seconds later.
            ShowBalloonTutorialPopup(2f);
        }
        else if (name == Tutorial.TUTORIAL_BONUS_TOUCH)
        {
            SetInteractionEnabled(true);
        }
    }

    /// <summary>
    /// Touch is turned off before the delay so nothing is sliced while the popup is pending.
    /// </summary>
    private void ShowBalloonTutorialPopup(float delay)
    {
        SetInteractionEnabled(false);
        StartCoroutine(_ShowBalloonTutorialPopup(delay));
    }

    private IEnumerator _ShowBalloonTutorialPopup(float delay)
    {
        // Because game can be paused this time, so WaitForSecondsIgnoreTimeScale used
        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

        // Page index 1; closing it calls OnFirstTutorialComplete by name.
        var popup = PopupManager.CreateHowToPlayPopup(this, 1);
        popup.SetCloseCallBack(gameObject, "OnFirstTutorialComplete");
        popup.Show();
    }

    /// <summary>
    /// Clearing the tutorial flag lets Update move formations again; the seen flag is stored when
    /// userData.Save next runs, as it does in GameOver.
    /// </summary>
    private void OnFirstTutorialComplete()
    {
        _isTutorialEnabled = false;
        _dataManager.userData.didSeeHowToPlay = true;
    }

    #endregion

    #region Game Play - Start / Pause / ON TRANSITION FINISHED / STOP / RESET / RESTART / CLEAN
    
    /// <summary>
    /// Music starts at once, while the status change and interaction wait for the delay inside
    /// _StartGame.
    /// </summary>
    private void StartGame(float delay = 0f, bool interactionEnabled = true)
    {
        PlayGameplayMusic();
        StartCoroutine(_StartGame(delay, interactionEnabled));
    }

    private IEnumerator _StartGame(float delay, bool interactionEnabled)
    {
        // Starting keeps Update limited to the accelerometer until the delay ends.
        _status = GameStatus.Starting;
        /* It's a fix for bad protection with our Reset functionalities */
        isGameJustReseted = false;

        // The wait ignores timeScale, so it still ends while game speed is 0.
        yield return Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay);

        // Snapshot of the stored best score; SetScore compares against this copy, so the high
        // score animation can fire once per run.
        _lastHighScore = _dataManager.userData.playerBestScore;
        _isHighScoreAchieved = false;

        // On the balloon path with a pending tutorial this is false, and the tutorial turns touch
        // on later.
        SetInteractionEnabled(interactionEnabled);

        // From here Update advances formations, bonuses and collisions.
        _status = GameStatus.Playing;

        balloon.Inflate(0.1f);
        EventManager.GameStart();

        AnalyticsManager.LevelStart();
    }

    /// <summary>
    /// Marks the run over, eases speed to 0, stores a better distance and queues the game over
    /// popup when asked; the user data save follows the popup scheduling.
    /// </summary>
    private void GameOver(bool showGameOverPopup, float delayForPopup, float slowDownTime = 1f)
    {
        _status = GameStatus.GameOver;

        SetInteractionEnabled(false);
        // Tweened, so the world slows over slowDownTime seconds.
        SetGameSpeed(0, slowDownTime);
        // Stop powerUps' time activity - it will continue when game start again
        powerUpController.StopImpermanentTimers();
        // Shapes are moving when game is stopped
        bonusCtrl.StopJustGeneratedBonuses();

        // A distance is written only when it beats the saved one.
        if (_maxReachedMeters > _dataManager.userData.maxReachedMeters)
        {
            _dataManager.userData.SetMaxReachedMeters(_maxReachedMeters);
        }

        EventManager.GameOver();

        if (showGameOverPopup)
        {
            ShowGameOverPopup(delayForPopup);
        }

        _dataManager.userData.Save();

        // Score is reported in steps of 200: 1,234 becomes 1,200 and 199 becomes 0.
        AnalyticsManager.LevelEnd(200 * ((int) _score / 200));
        // Play time is reported in steps of 5 seconds: 37.8 s is logged as 35.
        AnalyticsManager.LogEvent("GamePlay:LevelEndInSeconds", (float)(5 * (int) (_playTime / 5)));
    }

    /// <summary>
    /// Resets first so GameRestart listeners see a clean state, then starts with no delay and touch
    /// on.
    /// </summary>
    public void RestartGame()
    {
        ResetGame();

        EventManager.GameRestart();

        StartGame();
    }

    /// <summary>
    /// Each call adds to _pauseRetainCount even when already paused, so every pause needs a
    /// matching ResumeGame.
    /// </summary>
    public void PauseGame()
    {
        _pauseRetainCount++;

        if (_isPaused)
        {
            return;
        }

        _isPaused = true;

        // Stop movements of all animations included with HO Tween
        HOTween.Pause(iSlash.Config.tweenIdGame);

        // Disable user interactions
        SetInteractionEnabled(false);

        // A stopped game already saved its speed in StopGame and sits at 0, so that saved speed is
        // kept.
        if (_status != GameStatus.Stopped)
        {
            oldGameSpeed = _gameSpeed;
            SetGameSpeed(0);
        }

        // Do not inform listeners if game is Over (stopped) GameOver event
        // is used for that
        if (_status != GameStatus.Stopped)
        {
            EventManager.GamePaused();
        }
    }

    /// <summary>
    /// Counts pauses down and resumes only on the last one. With unPauseGame true the count is
    /// consumed but the game stays paused.
    /// </summary>
    public void ResumeGame(bool enableInteractions = true, bool unPauseGame = false)
    {
        // A resume with no pause pending is ignored, so the count cannot drop below 0.
        if (_pauseRetainCount == 0)
        {
            return;
        }

        _pauseRetainCount--;
        // Example: an ad and the back button both pause, giving count 2; the first resume returns
        // here at count 1 and the second carries on.
        if (_pauseRetainCount > 0)
        {
            return;
        }

        // OnPopupLayerInvisible passes true after game over, so tweens stay paused and speed stays
        // 0 behind the game over popup.
        if (!unPauseGame)
        {
            _isPaused = false;

            // Continue movements of all animations included with HO Tween
            HOTween.Play(iSlash.Config.tweenIdGame);

            // Continue game interactions - default: true
            if (_status != GameStatus.Stopped)
            {
                // A Stopped game keeps speed 0 and interaction off; ResumeStoppedGame handles that
                // state.
                if (enableInteractions)
                {
                    SetInteractionEnabled(true);
                }

                // Continue game speed with the speed before the pause
                SetGameSpeed(oldGameSpeed);
            }

            // Do not inform listeners if game is Over (stopped) GameOver event
            // is used for that
            if (_status != GameStatus.Stopped)
            {
                EventManager.GameResumed();
            }
        }
    }

    /// <summary>
    /// Stopped differs from paused: tweens keep running, and only ResumeStoppedGame, reached after
    /// save-me, brings the speed back.
    /// </summary>
    private void StopGame(float slowDownTime = 1f)
    {
        // Do not stop animations and interations while theme is switching - Loading Theme
        if (_status == GameStatus.Stopped)
            return;

        /* Status - Stoped */
        _status = GameStatus.Stopped;

        /* Interactions - disabled */
        SetInteractionEnabled(false);

        /* Game Speed 0 */
        oldGameSpeed = _gameSpeed;
        // The speed before stopping is kept so ResumeStoppedGame can return to it.
        SetGameSpeed(0, slowDownTime);

        /* Inform Listeners: It can inform - Game Paused event */
        if (!_isPaused)
        {
            // When already paused, listeners heard GamePaused from PauseGame.
            EventManager.GamePaused();
        }
    }

    /// <summary>
    /// Works only from Stopped; any other status returns unchanged.
    /// </summary>
    private void ResumeStoppedGame()
    {
        if (_status != GameStatus.Stopped)
        {
            return;
        }

        /* Interactions - enabled */
        _status = GameStatus.Playing;
        // Turning touch on also clears slice state through SetTouchesEnabled.
        SetInteractionEnabled(true);

        /* Game Speed continue */
        SetGameSpeed(oldGameSpeed, 0);

        /* Inform Listeners: It can inform - Game Resume event */
        if (!_isPaused)
        {
            EventManager.GameResumed();
        }
    }

    /// <summary>
    /// Returns counters, lists and controllers to their starting state and sends GameReset before
    /// and GameLateReset after. _StartGame clears the guard flag again.
    /// </summary>
    public void ResetGame()
    {
        // Add this flag for protecting when this method is called twice
        if (isGameJustReseted)
        {
            // A second reset before the next start is ignored.
            return;
        }
        isGameJustReseted = true;

        // Main game tween animation is killed
        HOTween.Kill(iSlash.Config.tweenIdGame);

        // Informing listeners - 1 ( BonusController ) 
        EventManager.GameReset();

        /* All variables - game and controllers - are setted to the init points */

        ClearAllSliceVariables();

        // A finger held across the reset may cut on its next move.
        _waitUntilTouchUpToSlice = false;

        /* Current game meter */
        _meters = 0;

        /* Formation - meter of the last created formation */
        _lastCreatedFormationMeters = firstFormationOffset;

        /* Formation - addtional speed for formations the default value is 0,
         * raised with formationAccelerationSpeed variable */
        _formationAdditionalSpeed = 0;
        /* Formation - Id of the last created formation */
        _currentFormationId = 0;

        /* Shape - Index of the last created shape */
        _shapeIndex = 0;
        /* Default Shape z */
        _defaultShapeZ = 0f;

        /* Play time - value of the time that user played in the current session*/
        _playTime = 0f;

        /* Last slice - force of the last slice, using for objects last slice
         * emitters while generating */
        _lastSliceForce = Vector3.zero;
        /* Last slice - torque of the last slice, using for objects last slice
         * emitters while generating */
        _lastSliceTorque = Vector3.zero;

        /*Resurrection - show count of the resurrection in the current game session -
         * inited with zero */
        saveMeShowCountInTheSameSession = 0;

        // Clears the last-slice text appended to the debug output.
        debugTextForShape = null;
        // Lets ShowGameOverScreens run again in the new game.
        willGameOverScreensShow = false;

        /* Game HUD score */
        SetScore(0, false);
        // The best score is refreshed on the HUD with animation; score and coins are set without.
        UpdateBestScore(true);

        /* Damage count */
        SetDamageCount(0, true, false);

        /* Coin count */
        SetCoinCount(0, false);

        /* Game speed */
        gameSpeed = 1f;
        // Both the live speed and the speed ResumeGame restores go back to 1.
        oldGameSpeed = 1f;

        /* Remove all other created objects - static game objects */
        RemoveAllShapes();
        // Shapes, flamethrowers and pods are destroyed before FormationController resets, so
        // nothing from the old run is left on screen.
        RemoveAllFlamethrowers();
        RemoveAllElectricPods();

        /* Formations */
        _formationController.Reset();

        /* Game status - resetted */
        _status = GameStatus.Starting;

        // Informing listeners - 2 ( Basic Bonus ) 
        EventManager.GameLateReset();
    }

    #endregion

    #region Formation

    // Return formation height
    private float AddFormation(LevelData levelData, Vector3 position)
    {
        // A null level adds nothing and reports height 0.
        if (levelData == null)
        {
            return 0;
        }

        /* Id - New id */
        _currentFormationId++;

        // Height of the whole formation; it is returned so AddFormationToQueue can place the next
        // one above it.
        float formationHeight = levelData.height;
        // Example: height 6 on a screen 10 units tall gives 6 - 5 = 1, so every object of the
        // formation is pushed up by 1.
        float heightToAddOffset = formationHeight - Device.orthoScreenHeight * 0.5f;

        // Offset for updating the vertical offset of the nextformation level
        position.y += heightToAddOffset;

        /* Add Shapes*/
        if (levelData.shapes != null)
        {
            foreach (LevelShapeData shapeData in levelData.shapes)
            {
                // Each shape is built at its level position and then shifted by the formation
                // offset.
                BoundaryShape newShape = AddShape(shapeData, _currentFormationId);
                newShape.transform.position += position;
            }
        }

        /* Add Falme Throwers */
        if (levelData.flamethrowers != null)
        {
            foreach (LevelFlamethrowerData flamethrowerData in levelData.flamethrowers)
            {
                // Flamethrowers and pods take the offset as a Vector2 and move themselves, so the
                // z of position is dropped.
                AddFlamethrower(flamethrowerData, position, _currentFormationId);
            }
        }

        /* Add Electric Pods */
        if (levelData.electricPods != null)
        {
            foreach (LevelElectricPodData electricPodData in levelData.electricPods)
            {
                AddElectricPod(electricPodData, position, _currentFormationId);
            }
        }

        return formationHeight;
    }

    #region Create new formation on queue

    /// <summary>
    /// Only y changes; exposed through formationVelocity.
    /// </summary>
    private Vector3 _formationVelocity = Vector3.zero;

    /// <summary>
    /// Screen-space positions of the current and previous touch samples; HandleTouch shifts current
    /// into last before storing a new one.
    /// </summary>
    private Vector2 touchPosition = Vector2.zero;
    private Vector2 lastTouchPosition = Vector2.zero;

    // Update formations due to game speed
    private void UpdateFormations(float delta)
    {
        // With the defaults 2 and 1.5 the extra speed is capped at 0.5.
        var maxAdditonalSpeed = maxFormationSpeed - baseFormationSpeed;
        // Added once per call, whatever the delta: at 0.0002 per call the 0.5 cap is reached after
        // 2,500 playing frames.
        _formationAdditionalSpeed += formationAccelerationSpeed;

        if (_formationAdditionalSpeed > maxAdditonalSpeed)
        {
            _formationAdditionalSpeed = maxAdditonalSpeed;
        }

        var formationDownSpeed = baseFormationSpeed + _formationAdditionalSpeed;
        // Example: speed 1.6 over a 0.02 s frame adds 0.032 meters.
        _meters += formationDownSpeed * delta;

        // Tracks the best distance across runs, which GetFormation receives.
        if (_meters > _maxReachedMeters)
        {
            _maxReachedMeters = _meters;
        }

        float contentScale = Device.contentScale;

        float offsetBelowTheScreen =  Device.orthoScreenHeight;

        // Two spawning modes: formations queued ahead of the player, or, in wave mode, one
        // formation at a time once the shapes are gone.
        if (!_formationController.ShowFormationAsWave(_meters))
        {
            int tryLoop = 0;
            // Adds formations until the last one ends more than a screen height, divided by
            // contentScale, ahead. Example: meters 10, height 10 and scale 2 keep adding while
            // that end is below 15.
            while (_meters + offsetBelowTheScreen / contentScale > _lastCreatedFormationMeters)
            {
                LevelData formation = _formationController.GetFormation(_meters, _maxReachedMeters);
                if (formation != null)
                {
                    AddFormationToQueue(formation);

                    // The counter rises only after a formation is added, so at most 26 are added
                    // in one frame.
                    if (++tryLoop > tryCountForLoop)
                    {
                        break;
                    }
                }
                else
                {
                    // A null formation ends the loop for this frame; it is asked for again next
                    // frame.
                    break;
                }
            }
        }
        else if (_boundaryShapes.Count == 0)
        {
            // wait until last formation removed
            LevelData formation = _formationController.GetFormation(_meters, _maxReachedMeters);
            // Wave mode waits until no shapes remain; flamethrowers and pods do not count.
            if (formation != null)
            {
                AddFormationToQueue(formation, true);
            }
        }

        // Negative because formations move down the screen.
        _formationVelocity.y = -formationDownSpeed;

        // Rebuilt every playing frame as the HUD debug output, with the last slice details
        // appended when set.
        string debugText = "Speed: " + formationDownSpeed.ToString("F1") + " - Meters: " + _meters.ToString("F1") + "\n" + _formationController.ToString();
        if (!string.IsNullOrEmpty(debugTextForShape))
        {
            debugText += "\n\n" + debugTextForShape;
        }

        gameHud.SetDebugOutput(debugText);
    }

    /// <summary>
    /// Chooses the meter where the formation starts, turns it into an offset from screen centre,
    /// adds the formation and records where its top ends for the next placement.
    /// </summary>
    private void AddFormationToQueue(LevelData levelData, bool waveEnabled = false)
    {
        // If wave is enabled create level shape on just behind the screen, otherwise
        // create it with spcae between formations
        float lastFormationsMeters = waveEnabled ?
            _meters + Device.orthoScreenHeight + (_currentFormationId == 0 ? formationCreateOffset : spaceBetweenFormations) :
            _lastCreatedFormationMeters + spaceBetweenFormations;

        // Formation must be created oun on just behind the top - It will never created out of the screen from bottom       
        lastFormationsMeters = Mathf.Max((_meters + (Device.orthoScreenHeight / Device.contentScale)), lastFormationsMeters);

        // Example in queued mode with screen height 10 and contentScale 1: last end 12 plus space
        // 1 gives 13, raised to meters 5 + 10 = 15; the offset y is (15 - 5 - 5) / 1 = 5, and
        // _lastCreatedFormationMeters becomes 15 plus the height.
        Vector3 formationOffset = new Vector3(0f, (lastFormationsMeters - _meters - Device.orthoScreenHeight * 0.5f) / Device.contentScale, 0f);
        float formationHeight = AddFormation(levelData, formationOffset);

        /* Last created formations right open area */
        _lastCreatedFormationMeters = lastFormationsMeters + formationHeight;
    }

    // This method is created after buddha power up - After buddha power up the
    // formations will be added with some distance.
    // We need to restore this wrong created contents
    private void CloseToTopUnseenFormations()
    {
        // With no shapes left, the next formation may start 0.2 beyond one screen height ahead.
        if (_boundaryShapes.Count == 0)
        {
            // It's basically enough for fixing this issue
            _lastCreatedFormationMeters = _meters + Device.orthoScreenHeight + 0.2f;
        }
        else
        {
            // Shifts everything down by the smallest gap between a shape's bottom and the screen
            // top, but only when no shape already reaches into the screen.
            bool noShapeIsAbove = true;
            float topMostShapeSpace = -1;

            // Screen top in world units: half the ortho height over contentScale.
            float offset = Device.orthoScreenHeight * 0.5f / Device.contentScale;
            foreach (BoundaryShape boundaryShape in _boundaryShapes)
            {
                // Shapes waiting to be detached are left out of the measurement.
                if (!_boundaryShapesToDetach.Contains(boundaryShape))
                {
                    var spaceFromTop = boundaryShape.bounds.min.y - offset;
                    // A shape with its bottom at or under the top edge means content is on screen
                    // already, so nothing moves.
                    if (spaceFromTop <= 0)
                    {
                        noShapeIsAbove = false;
                        break;
                    }

                    // -1 marks "not set"; only gaps above 0 reach here.
                    if (topMostShapeSpace == -1 || topMostShapeSpace > spaceFromTop)
                    {
                        topMostShapeSpace = spaceFromTop;
                    }
                }
            }

            // Example: shape bottoms 1.5 and 0.8 above the top edge; shapes, flamethrowers and
            // pods all move down 0.8.
            if (noShapeIsAbove && topMostShapeSpace > 0)
            {
                foreach (BoundaryShape boundaryShape in _boundaryShapes)
                {
                    Vector3 position = boundaryShape.transform.position;
                    position.y -= topMostShapeSpace;
                    boundaryShape.transform.position = position;
                }

                foreach (Flamethrower flameThrower in _flamethrowers)
                {
                    Vector3 position = flameThrower.transform.position;
                    position.y -= topMostShapeSpace;
                    flameThrower.transform.position = position;
                }

                foreach (ElectricPod electricPod in _electricPods)
                {
                    Vector3 position = electricPod.transform.position;
                    position.y -= topMostShapeSpace;
                    electricPod.transform.position = position;
                }

                // The next placement point moves by the same amount, so the next formation keeps
                // its spacing with the shifted ones.
                _lastCreatedFormationMeters -= topMostShapeSpace;
            }
        }
    }
    #endregion

    #endregion

    #region Objects - Shape

    // Add shape object with Shape Level Data - shapeData
    private BoundaryShape AddShape(LevelShapeData shapeData, int formationId)
    {
        // A null entry returns null without creating anything.
        if (shapeData == null)
        {
            return null;
        }

        // Game objects
        GameObject containerObject = new GameObject("Shape #" + _shapeIndex);
        // On the 3D layer, like the background.
        containerObject.layer = LayerMask.NameToLayer(iSlash.Config.layerName3D);
        containerObject.transform.parent = shapeContanier;

        BoundaryShape boundaryShape = containerObject.AddComponent<BoundaryShape>();

        // Add shape to the list of current shapes
        _boundaryShapes.Add(boundaryShape);

        // Level data is added
        boundaryShape.Init(this, shapeData, formationId, boundaryShapeTexture);

        // Default shape Z value - it uses for choice particles color
        // Shapes have same values for frontZ, so we are using a oly value for all
        if (boundaryShape.frontZ < _defaultShapeZ)
        {
            // _defaultShapeZ starts at 0 and ResetGame sets it to 0, so only a negative frontZ
            // lowers it; the lowest value seen is kept.
            _defaultShapeZ = boundaryShape.frontZ;
        }

        if (_isDebugMode)
        {
            boundaryShape.isDebugMode = true;
        }

        // Name of the game object - for debug   
        _shapeIndex++;

        // _shapeIndex only feeds the object name.
        return boundaryShape;
    }

    // Remove shape
    private void RemoveShape(BoundaryShape boundaryShape)
    {
        if (boundaryShape == null)
        {
            return;
        }

        // The component is told to destroy itself before it leaves the list.
        boundaryShape.Destroy();
        _boundaryShapes.Remove(boundaryShape);
    }

    // Remove all shapes that are added until currnet time
    private void RemoveAllShapes()
    {
        if (_boundaryShapes == null || _boundaryShapes.Count == 0)
        {
            return;
        }

        // Clearing waits until after the loop, since changing a List during foreach throws
        // InvalidOperationException.
        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            boundaryShape.Destroy();
        }

        _boundaryShapes.Clear();
    }

    // Detaches shape from BoundaryShapes list not removing it from component
    // This method is using for call when a shape is removed - For avoiding
    // removing item on a loop
    private void DetachObject(BoundaryShape boundaryShape)
    {
        if (boundaryShape == null)
        {
            return;
        }

        // Only the list entry goes; the game object stays alive.
        _boundaryShapes.Remove(boundaryShape);
    }

    // This list is using for removing this item outside of the that enumarator loop
    public void MarkAsDetached(BoundaryShape boundaryShape)
    {
        if (boundaryShape == null)
        {
            return;
        }

        // HandleTouch drains this list after its loop over _boundaryShapes;
        // CloseToTopUnseenFormations skips entries found here.
        _boundaryShapesToDetach.Add(boundaryShape);
    }

    // Return board shapes in the same formation
    public List<BoundaryShape> GetBoundaryShapes(int formationId)
    {
        // Returns null, not an empty list, when no shape has the given formationId.
        List<BoundaryShape> boundaryShapes = null;
        foreach (var boundaryShape in _boundaryShapes)
        {
            if (boundaryShape.formationId == formationId)
            {
                if (boundaryShapes == null)
                {
                    boundaryShapes = new List<BoundaryShape>();
                }

                boundaryShapes.Add(boundaryShape);
            }
        }

        return boundaryShapes;
    }

    /// <summary>
    /// Stops with a 0.25 s slow-down and pops the balloon; the game over screens come from
    /// OnBalloonPunctureAnimDidFinish.
    /// </summary>
    public void OnShapeCollidedBalloon(BoundaryShape boundaryShape, Vector2 collidePoint)
    {
        StopGame(0.25f);
        balloon.Pop(collidePoint);

        MusicManager.Instance.Stop();
    }

    /// <summary>
    /// After OnShapeCollidedBalloon has stopped the game, the StopGame inside ShowGameOverScreens
    /// returns early, and GameOver, if reached, eases with a time of 0.
    /// </summary>
    public void OnBalloonPunctureAnimDidFinish()
    {
        ShowGameOverScreens(0.5f, 0f);
    }

    /// <summary>
    /// Only stars that are not sliceable hurt; the first hit ends the scan and applies damage.
    /// </summary>
    private bool CheckStarsCollidesSegment(List<Star> stars, Vector2 point1, Vector2 point2)
    {
        if (stars == null)
        {
            return false;
        }

        Vector3 collidePosition;
        foreach (Star star in stars)
        {
            if (!star.sliceable && star.IsCollideWithSegment(point1, point2, out collidePosition))
            {
                PlayerCollidedWithStar(star, collidePosition);
                return true;
            }
        }

        return false;
    }

    private void PlayerCollidedWithStar(Star star, Vector3 collidePosition)
    {
        PlayerHadDamage(star, collidePosition);
    }

    /// <summary>
    /// Returns true when an iron edge is hit and handled: a burning edge damages the player, and a
    /// cold one plays a ricochet unless the slash is PowerSlash, which goes through it and returns
    /// false.
    /// </summary>
    private bool CheckIronEdgesCollide(List<IronEdge> ironEdges, Vector2 point1, Vector2 point2)
    {
        bool returnVal = false;

        IronEdge ironEdge;
        IntersectionPoint iPoint;
        if (CheckIronEdgesCollidesSegment(ironEdges, point1, point2, out ironEdge, out iPoint))
        {
            if (ironEdge.isBurning)
            {
                // Converts the shape-space hit to world space and sets z in front of the edge by
                // its depth.
                Vector3 worldPoint = ironEdge.boundaryShape.ShapeToWorldPoint(new Vector2(iPoint.x, iPoint.y));
                worldPoint.z = ironEdge.transform.position.z - ironEdge.size.z;

                PlayerHadDamage(ironEdge, worldPoint);
                returnVal = true;
            }
            else if (_slashType != SlashType.PowerSlash)
            {
                // Stroke angle in degrees minus 90: a stroke straight up gives 0 and one to the
                // right gives -90.
                SliceCollidedWithIron(ironEdge, iPoint.ToVector2(),
                                           Mathf.Atan2(iPoint.y - point1.y, iPoint.x - point1.x) / Mathf.PI * 180.0f - 90f);
                returnVal = true;
            }
        }

        return returnVal;
    }

    private bool CheckIronEdgesCollidesSegment(List<IronEdge> ironEdges, Vector2 point1, Vector2 point2, 
                                               out IronEdge ironEdge, out IntersectionPoint intersection)
    {
        if (ironEdges != null)
        {
            foreach (IronEdge edge in ironEdges)
            {
                // Invisible edges are skipped.
                if (edge.isInvisible)
                    continue;

                if (edge.shape.GetSegmentIntersectionPoint(point1, point2, out intersection))
                {
                    ironEdge = edge;
                    return true;
                }
            }
        }

        // When nothing is hit the out values are null and zero, since C# needs them assigned on
        // each return.
        ironEdge = null;
        intersection = IntersectionPoint.zero;
        return false;
    }

    private void SliceCollidedWithIron(ObjectOnShape collidedObject, Vector2 position, float angle)
    {
        // Unscaled time keeps the 0.1 s throttle working in slow motion and at speed 0.
        float currentTime = Time.unscaledTime;
        if (currentTime - lastIronHitPlayTime > 0.1f)
        {
            lastIronHitPlayTime = currentTime;

            Transform fx = Instantiate(_assetManager.GetGameObject("Iron Hit Anim")).transform;
            fx.parent = collidedObject.boundaryShape.fxContainer;

            // Example: -90 becomes 270.
            if (angle < 0)
            {
                angle = angle + 360;
            }

            // Angles between 90 and 180 are pulled 60 % of the way toward 90: 150 becomes 114.
            if (angle > 90 && angle < 180)
            {
                angle = 90 + (angle - 90) * 0.4f;
            }
            else if (angle > 180 && angle < 270)
            {
                // Angles between 180 and 270 are pulled toward 270 the same way: 200 becomes 242.
                angle = 270 - (270 - angle) * 0.4f;
            }

            // The effect is parented to the hit shape's fxContainer and sits 0.01 in front of the
            // object in z.
            fx.localPosition = new Vector3(position.x, position.y, collidedObject.transform.position.z - 0.01f);
            fx.localRotation = Quaternion.Euler(0, 0, angle);

            // The hit shape shakes and a light haptic pulse plays along with the sound.
            collidedObject.boundaryShape.Shake(0.1f, 0.25f);

            HapticFeedback.Impact(HapticFeedback.ImpactType.Light);
            soundManager.PlayIronCollide();
        }
    }

    /// <summary>
    /// Obstacles are tested first, then pod, flamethrower and wind blade bodies, each giving a
    /// ricochet; the first hit ends the chain.
    /// </summary>
    private bool CheckObstaclesCollide(BoundaryShape boundaryShape, Vector2 point1, Vector2 point2)
    {
        bool returnVal = false;

        Obstacle obstacle;
        IntersectionPoint iPoint;
        if (CheckObstaclesCollidesSegment(boundaryShape.obstacles, point1, point2, out obstacle, out iPoint))
        {
            // Can be false: a cold obstacle hit by PowerSlash lets the stroke pass.
            returnVal = HandleObstacleCollide(obstacle, point1, point2, iPoint);
        }
        else if (CheckElectricPodCollidesSegment(boundaryShape.electricPods, point1, point2))
        {
            returnVal = true;
        }
        else if (CheckFlamethrowerCollidesSegment(boundaryShape.flamethrowers, point1, point2))
        {
            returnVal = true;
        }
        else if (CheckWindBladePodCollidesSegment(boundaryShape.windBlades, point1, point2))
        {
            returnVal = true;
        }

        return returnVal;
    }

    private bool CheckObstaclesCollidesSegment(List<Obstacle> obstacles, Vector2 point1, Vector2 point2, 
                                               out Obstacle obstacle, out IntersectionPoint intersection, bool onlyUnbinded = false)
    {
        if (obstacles != null)
        {
            foreach (Obstacle obstacle2 in obstacles)
            {
                // With onlyUnbinded, only obstacles released from their shape count;
                // obstacleForBlade must be set either way.
                if ((!onlyUnbinded || obstacle2.unbinded) && obstacle2.obstacleForBlade && obstacle2.GetSegmentIntersectionPoint(point1, point2, out intersection))
                {
                    obstacle = obstacle2;
                    return true;
                }
            }
        }

        obstacle = null;
        intersection = IntersectionPoint.zero;
        return false;
    }

    /// <summary>
    /// Burning obstacles damage the player at the hit point; cold ones ricochet unless the slash is
    /// PowerSlash.
    /// </summary>
    private bool HandleObstacleCollide(Obstacle obstacle, Vector2 slicePoint1, Vector2 slicePoint2, IntersectionPoint intersection)
    {
        if (obstacle.isBurning)
        {
            // Z is the obstacle's local z minus its depth, converted with the shape transform.
            Vector3 damagePos = obstacle.boundaryShape.ShapeToWorldPoint(new Vector3(intersection.x, intersection.y,
                                                        obstacle.transform.localPosition.z - obstacle.size.z));
            PlayerHadDamage(obstacle, damagePos);
            return true;
        }
        else if (_slashType != SlashType.PowerSlash)
        {
            SliceCollidedWithIron(obstacle, intersection.ToVector2(), Mathf.Atan2(intersection.y - slicePoint1.y, intersection.x - slicePoint1.x) / Mathf.PI * 180.0f - 90f);
            return true;
        }

        return false;
    }
    #endregion

    #region Flamethrower

    /// <summary>
    /// Creates the flamethrower at its level position, moves it by the formation offset and applies
    /// its on/off timing.
    /// </summary>
    public Flamethrower AddFlamethrower(LevelFlamethrowerData data, Vector2 formationOffset, int formationId)
    {
        Flamethrower flamethrower = AddFlamethrower(formationId,
                                         data.position, data.size, data.angle,
                                         data.rotateType, data.pathData);

        flamethrower.Move(formationOffset);
        flamethrower.SetFlame(data.flameOn, data.flameDelay, data.flameDurationOn, data.flameDurationOff);

        return flamethrower;
    }

    /// <summary>
    /// Instantiates the prefab, registers it in _flamethrowers and names it by the list size;
    /// returns null when the prefab is missing.
    /// </summary>
    public Flamethrower AddFlamethrower(int formationId, Vector2 position, float flameSize,
                           float flameAngle, MoveableRotateType rotateType, PathData pathData = null)
    {
        GameObject flamethrowerPrefab = _assetManager.GetGameObject("Flamethrower");
        if (flamethrowerPrefab == null)
        {
            return null;
        }

        GameObject flamethrowerObj = Instantiate(flamethrowerPrefab);
        Flamethrower flamethrower = flamethrowerObj.GetComponent<Flamethrower>();
        flamethrower.Init(this, null, otherObjectsContanier, formationId, position,
                           flameSize, flameAngle, rotateType, pathData);

        // A Remover is attached with the first part as its model.
        Remover remover = flamethrower.gameObject.AddComponent<Remover>();
        remover.model = flamethrower.parts[0];

        if (_isDebugMode)
        {
            flamethrower.isDebugMode = true;
        }

        _flamethrowers.Add(flamethrower);
        // Names follow the list size, so a name can repeat after removals.
        flamethrowerObj.name = "Flamethrower " + _flamethrowers.Count;

        return flamethrower;
    }

    public void RemoveFlamethrower(Flamethrower flamethrower)
    {
        if (_flamethrowers == null || flamethrower == null)
        {
            return;
        }

        // A destroyed Unity object tests false, so Destroy is called only on a live one; the list
        // entry is removed in both cases.
        if (flamethrower.gameObject)
        {
            flamethrower.Destroy();
        }

        _flamethrowers.Remove(flamethrower);
    }

    // Remove all flamethrowers that are added until currnet time
    private void RemoveAllFlamethrowers()
    {
        if (_flamethrowers == null || _flamethrowers.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _flamethrowers.Count; i++)
        {
            _flamethrowers[i--].Destroy();
        }

        _flamethrowers.Clear();
    }

    // Detaches flamethrower from Flamethrowers list not removing it from component
    // This method is using for call when a flamethrower is removed - For avoid
    // removing item on a loop
    public void DetachObject(Flamethrower flamethrower)
    {
        // Drops the entry only; the object keeps living.
        if (_flamethrowers == null)
        {
            return;
        }

        _flamethrowers.Remove(flamethrower);
    }

    /// <summary>
    /// Tests flamethrower bodies as circles of Flamethrower.radius, skipping released ones; the
    /// first hit ricochets.
    /// </summary>
    private bool CheckFlamethrowerCollidesSegment(List<Flamethrower> flamethrowers, Vector2 point1, Vector2 point2)
    {
        if (flamethrowers == null)
            return false;

        Vector2 intersection;
        foreach (Flamethrower flamethrower in flamethrowers)
        {
            if (flamethrower.unbinded)
                continue;

            if (iSlash.Math.CircleCollidesSegment(flamethrower.position, Flamethrower.radius, point1, point2, out intersection))
            {
                SliceCollidedWithIron(flamethrower, intersection, Mathf.Atan2(intersection.y - point1.y, intersection.x - point1.x) / Mathf.PI * 180.0f - 90f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the flames and damages the player on the first hit; with onlyUnbinded only released
    /// flamethrowers count.
    /// </summary>
    private bool CheckFlamethrowerFlameCollidesSegment(List<Flamethrower> flamethrowers, Vector2 point1, Vector2 point2, bool onlyUnbinded = false)
    {
        if (flamethrowers == null)
            return false;

        Vector3 collidePosition;
        foreach (Flamethrower flamethrower in flamethrowers)
        {
            if (onlyUnbinded && !flamethrower.unbinded)
            {
                continue;
            }

            if (flamethrower.IsFlameCollideWithSegment(point1, point2, out collidePosition))
            {
                PlayerCollidedWithFlamethrowerFlame(flamethrower, collidePosition);
                return true;
            }
        }

        return false;
    }

    private void PlayerCollidedWithFlamethrowerFlame(Flamethrower flamethrower, Vector3 worldCollidePosition)
    {
        PlayerHadDamage(flamethrower, worldCollidePosition);
    }

    #endregion

    #region Electric Pod

    /// <summary>
    /// Picks the pod angle: Random gives 0..360, Range with angleStart 30 and angle 60 gives
    /// 30..90, and other types use angle as given.
    /// </summary>
    public ElectricPod AddElectricPod(LevelElectricPodData data, Vector2 formationOffset, int formationId)
    {
        float angle = 0;
        // Random picks any angle. Range picks from angleStart to angleStart + angle. Otherwise the
        // fixed angle is used.
        if (data.angleType == ElectricPod.ElectricPodAngleType.Random) {
            angle = Random.Range(0f, 360f);
        } else if (data.angleType == ElectricPod.ElectricPodAngleType.Range) {
            angle = Random.Range(data.angleStart, data.angleStart + data.angle);
        } else {
            angle = data.angle;
        }

        ElectricPod electricPod = AddElectricPod(formationId, data.id, data.color, data.position,
                                                 data.pathData, data.moving, angle, data.waitShapesToDiscard);
        electricPod.Move(formationOffset);

        // A connectId above -1 links this pod to another and sets its electricity timing; -1
        // leaves it unconnected.
        if (data.connectId > -1)
        {
            electricPod.SetElectricity(data.connectId, data.electricityOn,
                                     data.electricityDelay,
                                     data.electricityDurationOn,
                                     data.electricityDurationOff);
        }
        
        return electricPod;
    }

    public ElectricPod AddElectricPod(int formationId, int id, int color, Vector2 position,
                                      PathData pathData = null, bool moving = false, float angle = 0, bool waitShapesToDiscard = false)
    {
        // Returns null when the prefab is missing, before anything is registered.
        GameObject electricPodPrefab = AssetManager.Instance.GetGameObject("Electric Pod");
        if (electricPodPrefab == null)
        {
            return null;
        }

        GameObject electricPodObj = Instantiate(electricPodPrefab);
        ElectricPod electricPod = electricPodObj.GetComponent<ElectricPod>();
        electricPod.Init(id, color, this, null, otherObjectsContanier, formationId, position,
                         pathData, true, moving, angle, waitShapesToDiscard);

        if (_electricPods == null)
        {
            _electricPods = new List<ElectricPod>();
        }

        _electricPods.Add(electricPod);
        // Named by the list size, like flamethrowers.
        electricPodObj.name = "Pod " + _electricPods.Count;

        return electricPod;
    }

    public void RemoveElectricPod(ElectricPod pod)
    {
        if (_electricPods == null || pod == null)
        {
            return;
        }

        if (pod.gameObject)
        {
            pod.Destroy();
        }

        _electricPods.Remove(pod);
    }

    // Remove all pods that are added until currnet time
    private void RemoveAllElectricPods()
    {
        if (_electricPods == null || _electricPods.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _electricPods.Count; i++)
        {
            _electricPods[i--].Destroy();
        }

        _electricPods.Clear();
    }

    // Detaches pod from Pods list not removing it from component
    // This method is using for call when a pod is removed - Otherwise
    // removing item on a loop
    public void DetachObject(ElectricPod pod)
    {
        if (_electricPods == null)
        {
            return;
        }

        _electricPods.Remove(pod);
    }

    /// <summary>
    /// Tests pod bodies as circles of ElectricPod.radius, skipping released pods; the first hit
    /// ricochets.
    /// </summary>
    private bool CheckElectricPodCollidesSegment(List<ElectricPod> electricPods, Vector2 point1, Vector2 point2)
    {
        if (electricPods == null)
        {
            return false;
        }

        Vector2 intersection;
        foreach (ElectricPod electricPod in electricPods)
        {
            if (!electricPod.unbinded &&
                iSlash.Math.CircleCollidesSegment(electricPod.position, ElectricPod.radius, point1, point2, out intersection))
            {
                SliceCollidedWithIron(electricPod, intersection, Mathf.Atan2(intersection.y - point1.y, intersection.x - point1.x) / Mathf.PI * 180.0f - 90f);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the electricity between pods and damages the player on the first hit; with
    /// onlyUnbinded only released pods count.
    /// </summary>
    private bool CheckElectricityCollidesSegment(List<ElectricPod> electricPods, Vector2 point1, Vector2 point2, bool onlyUnbinded = false)
    {
        if (electricPods == null)
        {
            return false;
        }

        Vector3 collidePosition;
        foreach (ElectricPod electricPod in electricPods)
        {
            if (onlyUnbinded && !electricPod.unbinded)
            {
                continue;
            }

            if (electricPod.IsElectricityCollideWithSegment(point1, point2, out collidePosition))
            {
                PlayerCollidedWithElectricity(electricPod, collidePosition);
                return true;
            }
        }

        return false;
    }

    private void PlayerCollidedWithElectricity(ElectricPod electricPod, Vector3 worldCollidePosition)
    {
        PlayerHadDamage(electricPod, worldCollidePosition);
    }

    #endregion

    #region Windblade Pod

    /// <summary>
    /// Wind blade pods are tested with WindBlade.podRadius and have no released-state filter.
    /// </summary>
    private bool CheckWindBladePodCollidesSegment(List<WindBlade> windBlades, Vector2 point1, Vector2 point2)
    {
        if (windBlades == null)
        {
            return false;
        }

        Vector2 intersection;
        foreach (WindBlade windBlade in windBlades)
        {
            if (iSlash.Math.CircleCollidesSegment(windBlade.position, WindBlade.podRadius, point1, point2, out intersection))
            {
                SliceCollidedWithIron(windBlade, intersection, Mathf.Atan2(intersection.y - point1.y, intersection.x - point1.x) / Mathf.PI * 180.0f - 90f);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The blades themselves damage the player.
    /// </summary>
    private bool CheckWindBladeCollidesSegment(List<WindBlade> windBlades, Vector2 point1, Vector2 point2)
    {
        if (windBlades == null)
        {
            return false;
        }

        Vector3 collidePosition;
        foreach (WindBlade windBlade in windBlades)
        {
            if (windBlade.IsBladeCollideWithSegment(point1, point2, out collidePosition))
            {
                PlayerCollidedWithWindBlade(windBlade, collidePosition);
                return true;
            }
        }

        return false;
    }

    private void PlayerCollidedWithWindBlade(WindBlade windBlade, Vector3 worldCollidePosition)
    {
        PlayerHadDamage(windBlade, worldCollidePosition);
    }

    #endregion

    #region Slice events

    // Checks the last touch segment against the objects of the shapes that
    // are being sliced
    private void UpdateCollisions()
    {
        // Walks the shapes under an active slice, ends a slice that has run past one second, and
        // tests the last touch segment against hazards on the others.
        if (_boundaryShapes.Count == 0)
            return;

        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            // Only shapes whose outline the stroke has crossed take part.
            if (!boundaryShape.firstIntOccured)
                continue;

            // Unscaled time, so the one-second limit counts real time even in slow motion.
            boundaryShape.sliceTime = Time.unscaledTime - boundaryShape.firstIntersectionTime;
            if (boundaryShape.sliceTime < sliceTimeOutDuration)
            {
                bool sliceOnTheShape = true;
                Vector2 point1 = boundaryShape.ScreenToShapePoint(lastTouchPosition);
                Vector2 point2 = boundaryShape.ScreenToShapePoint(touchPosition);

                // Damaging hazards come first; when none is hit, obstacle bodies can still
                // ricochet.
                if (CheckStarsCollidesSegment(boundaryShape.stars, point1, point2))
                {
                    sliceOnTheShape = false;
                }
                else if (CheckElectricityCollidesSegment(boundaryShape.electricPods, point1, point2))
                {
                    sliceOnTheShape = false;
                }
                else if (CheckFlamethrowerFlameCollidesSegment(boundaryShape.flamethrowers, point1, point2))
                {
                    sliceOnTheShape = false;
                }
                else if (CheckWindBladeCollidesSegment(boundaryShape.windBlades, point1, point2))
                {
                    sliceOnTheShape = false;
                }

                if (sliceOnTheShape)
                {
                    CheckObstaclesCollide(boundaryShape, point1, point2);
                }
            }
            else
            {
                // The break ends the loop at the first timed-out shape; the rest are handled on
                // later frames.
                SliceCanceledOnShape(boundaryShape);
                break;
            }
        }
    }

    /// <summary>
    /// Extends the stroke 0.75 into the shape, gathers outline crossings, cuts when there are two
    /// or more, and ends the slice on this shape once the finger leaves it.
    /// </summary>
    private void CheckSlices(BoundaryShape boundaryShape, Vector2 lastPointOnShape, Vector2 currentPointOnShape)
    {
        // Unit direction of the stroke scaled to 0.75 shape units.
        Vector2 normalizedPoint = (currentPointOnShape - lastPointOnShape).normalized * 0.75f;
        bool currentIsInside = boundaryShape.PointIsInside(currentPointOnShape);

        // The start is pulled back only on the first segment of a stroke that begins inside the
        // shape; after that the flag keeps the raw point.
        Vector2 calculatedLastPoint = boundaryShape.firstPointOnShapeExtendFlag ||
                                      !boundaryShape.PointIsInside(lastPointOnShape) ?
                                      lastPointOnShape : lastPointOnShape - normalizedPoint;
        // A point inside is pushed forward so a stroke that stops just short of the edge still
        // crosses it: moving right from (1,0) to (2,0) inside gives (2.75,0).
        Vector2 calculatedCurrentPoint = currentIsInside ? currentPointOnShape + normalizedPoint : currentPointOnShape;
        boundaryShape.firstPointOnShapeExtendFlag = true;

        UpdateIntersections(boundaryShape, calculatedLastPoint, calculatedCurrentPoint);

        // Two crossings make at least one chord across the shape.
        bool willSlice = intersections.Count > 1;

        // Released hazards can block the cut; the tutorial skips this check.
        bool cutterCollide = !_isTutorialEnabled && CheckCollidesUnbindedShapeObjects(boundaryShape, lastPointOnShape, currentPointOnShape);
        if (!cutterCollide && willSlice)
        {
            // In the tutorial, the first two crossings shifted by the shape position must match
            // the expected cut.
            if (!_isTutorialEnabled || tutorialManager.IsCorrectSlice(intersections[0].ToVector3() + boundaryShape.position, intersections[1].ToVector3() + boundaryShape.position))
            {
                SliceShape(boundaryShape, intersections, lastPointOnShape, currentPointOnShape);
            }
        }

        if (willSlice)
        {
            // After a cut, timing is reset but lastIntersection is kept, so the next segment
            // starts from the last crossing.
            ClearSliceVariablesOnShape(boundaryShape, true);
        }

        // Once the finger has left the shape, the slice on it ends and the stored crossing is
        // cleared.
        if (boundaryShape.firstIntOccured && !currentIsInside)
        {
            boundaryShape.lastIntersection = IntersectionPoint.zero;

            // Clear slice variables
            boundaryShape.firstIntOccured = false;
            boundaryShape.firstIntersectionTime = 0;

            _slashSoundHelper.OnShapeIntersectionEnd();
        }
    }

    /// <summary>
    /// Builds intersections in order: the stored crossing, new crossings from it to the current
    /// point, then the raw segment crossings. It also starts the slice timer and stores the last
    /// crossing.
    /// </summary>
    private void UpdateIntersections(BoundaryShape boundaryShape,
                                                 Vector2 lastPointOnShape, Vector2 currentPointOnShape, bool extendIfPossible = true)
    {
        intersections.Clear();

        boundaryShape.GetSegmentIntersectionPoints(lastPointOnShape, currentPointOnShape, ref intersections1);
        IntersectionPoint intersection;
        int intCount1 = intersections1.Count;

        // A stored point exactly at (0,0) counts as no stored crossing.
        if (boundaryShape.lastIntersection.x != 0 || boundaryShape.lastIntersection.y != 0)
        {
            intersections.Add(boundaryShape.lastIntersection);

            boundaryShape.GetSegmentIntersectionPoints(new Vector2(boundaryShape.lastIntersection.x, boundaryShape.lastIntersection.y), 
                                                       currentPointOnShape, ref intersections2);

            int intCount2 = intersections2.Count;
            if (intCount2 > 0)
            {
                IntersectionPoint intR1 = (intCount1 > 0) ? intersections1[intCount1 - 1] : IntersectionPoint.zero;

                for (int i = 0; i < intCount2; i++)
                {
                    intersection = intersections2[i];
                    // Drops crossings on the same outline edge as the stored one or as the last
                    // raw crossing, and any with x or y equal to 0.
                    if (intersection.index != boundaryShape.lastIntersection.index &&
                        intR1.index != intersection.index &&
                        intersection.x != 0 && intersection.y != 0)
                    {
                        intersections.Add(intersection);
                    }
                }

                intersections2.Clear();
            }
        }

        if (intCount1 > 0)
        {
            for (var i = 0; i < intCount1; i++)
            {
                intersections.Add(intersections1[i]);
            }

            intersections1.Clear();
        }

        int intCount = intersections.Count;
        if (intCount > 0)
        {
            // The first crossing starts the one-second timer and the intersection sound.
            if (!boundaryShape.firstIntOccured)
            {
                boundaryShape.firstIntOccured = true;
                boundaryShape.firstIntersectionTime = Time.unscaledTime;

                _slashSoundHelper.OnShapeIntersectionStart();
            }

            // If the stroke meets an iron edge, which also plays damage or a ricochet, the stored
            // crossing is not advanced, so the cut does not carry past the iron.
            if (!CheckIronEdgesCollide(boundaryShape.ironEdges, currentPointOnShape, lastPointOnShape))
            {
                boundaryShape.lastIntersection = intersections[intCount - 1];
            }
        }
    }

    /// <summary>
    /// Cuts along the chords between consecutive crossings, keeps the strongest force, scores the
    /// removed area and throws the shape when little of it is left.
    /// </summary>
    private void SliceShape(BoundaryShape boundaryShape, List<IntersectionPoint> intersectionPoints, 
                            Vector2 lastPointOnShape, Vector2 currentPointShape)
    {
        // Can Cancel
        boundaryShape.sliceTime = Time.unscaledTime - boundaryShape.firstIntersectionTime;
        // The tutorial has no time limit; otherwise a cut after one second is cancelled.
        if (_isTutorialEnabled || boundaryShape.sliceTime < sliceTimeOutDuration)
        {
            int successfulSliceCount = 0;

            IntersectionPoint point1, point2;
            Vector3 bestForce = Vector3.zero, bestTorque = Vector3.zero;


            // Area of the current (before sliced) board shape
            float beforeSliceArea = boundaryShape.currentArea;

            // Power of the slice - It's depending on velocity of the touch
            float speed = boundaryShape.sliceTime == 0 ? 1 :
                                       (Vector2.Distance(currentPointShape, lastPointOnShape) / boundaryShape.sliceTime);

            // Maps stroke speed to power between minSlicePower and 1: with 0.2 and unit speed 100,
            // speed 50 gives 0.2 + 0.5 × 0.8 = 0.6 and speed 150 gives 1.
            float slicePower = minSlicePower + Mathf.Clamp01(speed / slicePowerUnitSpeed) * (1f - minSlicePower);

            // Pairs 0-1, 1-2 and so on, so n crossings give n - 1 candidate chords.
            for (int i = 0; i < intersectionPoints.Count - 1; i++)
            {
                // Intersections
                point1 = intersectionPoints[i];

                // Point2 - Last Intersection
                point2 = intersectionPoints[i + 1];

                // If two intersection points are same - ie: point 1 is intersect and the same point is out interestion :)
                if (IntersectionPoint.EqualToPoint(point1, point2))
                {
                    continue;
                }

                // Check index is same - that means shape path name first and last
                // points are same - they have some kind of duplicate points
                // on the path
                if (point1.index == point2.index)
                {
                    continue;
                }

                // A chord whose midpoint is outside the shape runs through empty space beside a
                // concave part and is skipped.
                if (!boundaryShape.PointIsInside(new Vector2((point1.x + point2.x) / 2f, (point1.y + point2.y) / 2f)))
                {
                    continue;
                }


                Vector2 spoint1 = new Vector2(point1.x, point1.y);
                Vector2 spoint2 = new Vector2(point2.x, point2.y);

                // A damaging hazard on a chord stops the whole loop, and later chords are not cut.
                if (!_isTutorialEnabled) {
                    if (CheckStarsCollidesSegment(boundaryShape.stars, spoint1, spoint2))
                    {
                        break;
                    }
                    else if (CheckElectricityCollidesSegment(boundaryShape.electricPods, spoint1, spoint2))
                    {
                        break;
                    }
                    else if (CheckFlamethrowerFlameCollidesSegment(boundaryShape.flamethrowers, spoint1, spoint2))
                    {
                        break;
                    }
                    else if (CheckWindBladeCollidesSegment(boundaryShape.windBlades, spoint1, spoint2))
                    {
                        break;
                    }
                }

                // Iron or obstacles on a chord skip just that chord.
                if (CheckIronEdgesCollide(boundaryShape.ironEdges, spoint1, spoint2) ||
                    CheckObstaclesCollide(boundaryShape, spoint1, spoint2))
                {
                    continue;
                }

                // Calculated SliceForce and SliceTorque values using
                // semi-random values, intersectionPoints and slicePower -
                // And Slice the shadpe
                Vector3 sliceForce, sliceTorque;
                bool isSliced = this.CreateSlices(boundaryShape, point1, point2, slicePower, out sliceForce, out sliceTorque);
                if (isSliced)
                {
                    // Keeps the force and torque with the largest force magnitude among the cuts
                    // that worked.
                    if (bestForce.magnitude < sliceForce.magnitude)
                    {
                        bestForce = sliceForce;
                        bestTorque = sliceTorque;
                    }

                    // Register successfull slices
                    successfulSliceCount++;
                }
            }

            if (successfulSliceCount > 0)
            {
                _lastSliceForce = bestForce;
                _lastSliceTorque = bestTorque;

                // Positive while more of the shape is left than its discard target.
                float areaPercentageDifference = boundaryShape.areaPercentage - boundaryShape.targetPercentToDiscard;

                // Throws the shape when it is at or under its target, or when what remains is no
                // larger than what this call removed: area 10 cut to 4 removes 6, and 4 ≤ 6 throws
                // it.
                if (areaPercentageDifference <= 0 ||
                     boundaryShape.currentArea <= beforeSliceArea - boundaryShape.currentArea)
                {
                    Vector3 kickForce = bestForce;
                    // The force's x is mirrored, and the torque is reversed and scaled by 1.1 to
                    // 1.25.
                    kickForce.x *= -1;
                    boundaryShape.Kick(kickForce, bestTorque * Random.Range(-1.1f, -1.25f));
                }

                /* Score */
                float areaValue = areaPercentageDifference > 0 ?
                       (beforeSliceArea - boundaryShape.currentArea) : beforeSliceArea;
                // Above target the score uses the removed area; otherwise the whole area before
                // the cut.
                float slicePercentage = areaValue / boundaryShape.originalArea;

                // Example: area 6 with the multiplier 50 adds 6 × 50 × 0.25 = 75 points.
                AddScore(areaValue * slicePercentMultiForScore * 0.25f);

                // The next stroke segment on this shape may be pulled back again in CheckSlices.
                boundaryShape.firstPointOnShapeExtendFlag = false;
                EventManager.ShapeSliced(boundaryShape, slicePercentage);
                debugTextForShape = boundaryShape.name + " - Org. Area: " + boundaryShape.originalArea + " - Curr. Area: " +
                                       boundaryShape.currentArea + "\nSlice Area: " + areaValue + " - Slice Perc: " + slicePercentage;
            }
        }
        else
        {
            SliceCanceledOnShape(boundaryShape);
        }
    }

    /// <summary>
    /// Decides which of the two pieces stays; exactly one flag ends up true.
    /// </summary>
    private void DecideToRemaningPart(BoundaryShape boundaryShape, List<Star> starsToSlice,
                                      ShapePoint[] shapePoints1, ShapePoint[] shapePoints2,
                                      ShapePoint[] rotatedShapePoints1, ShapePoint[] rotatedShapePoints2,
                                      Vector2 rotatedSlicePoint1, Vector2 rotatedSlicePoint2,
                                      out bool isRemainingPart1, out bool isRemainingPart2)
    {

        // Decide Which part will be removed
        float area1 = iSlash.Math.ShapeArea(shapePoints1);
        float area2 = iSlash.Math.ShapeArea(shapePoints2);

        isRemainingPart1 = false;
        isRemainingPart2 = false;

        // Choice Top Piece To Remove - Circumambient oclock graphics
        if (rotatedSlicePoint1.x != rotatedSlicePoint2.x)
        {
            // Line through the rotated slice points as y = m x + b; a vertical slice skips this
            // and falls through to the area rule.
            float m = (rotatedSlicePoint2.y - rotatedSlicePoint1.y) / (rotatedSlicePoint2.x - rotatedSlicePoint1.x);
            float b = rotatedSlicePoint2.y - m * rotatedSlicePoint2.x;

            Vector2 shape1Center = iSlash.Math.GetShapeCenter(rotatedShapePoints1);
            float calculatedY = m * shape1Center.x + b;

            // Whether piece 1's centre lies above the slice line in the upright frame.
            bool point1IsAboveTheLine = shape1Center.y > calculatedY;

            // Top piece will be removed if it is smaller than found, also the
            // percent difference is between %5-%50.
            bool check1 = point1IsAboveTheLine ? area1 < area2 : area2 < area1;
            // Applies when the piece above the line is the smaller one.
            if (check1)
            {
                // Ratio of smaller to larger area, from 0 to 1.
                float diffPercent = area1 > area2 ? area2 / area1 : area1 / area2;
                // Example with the default 0.6: piece 1 above with area 4 and piece 2 with area 6
                // give ratio 0.667, so piece 1 is marked remaining and piece 2 goes.
                if (diffPercent > maxPercentageDiffToChoiceTopPieceToRemove)
                {
                    isRemainingPart1 = point1IsAboveTheLine;
                    isRemainingPart2 = !isRemainingPart1;
                    return;
                }
            }
        }

        // Other Options - The biggest piece is the one that will be preserved
        isRemainingPart1 = area1 > area2;
        // Otherwise the larger piece stays; with equal areas piece 2 stays.
        isRemainingPart2 = !isRemainingPart1;
    }

    /// <summary>
    /// Splits the shape along one chord, sends one piece off with force and torque, carries objects
    /// on it away, spawns bonuses and effects, and reports whether a piece was made.
    /// </summary>
    private bool CreateSlices(BoundaryShape boundaryShape, IntersectionPoint point1, IntersectionPoint point2,
                              float slicePower, out Vector3 sliceForce, out Vector3 sliceTorque)
    {
        sliceForce = Vector3.zero;
        sliceTorque = Vector3.zero;

        bool created = false;

        Vector2 slicePoint1 = new Vector2(point1.x, point1.y);
        Vector2 slicePoint2 = new Vector2(point2.x, point2.y);

        ShapePoint[] shapePoints1, shapePoints2;
        bool switchLeftRight;
        // False when the shape cannot produce two pieces for these points; the outs stay zero.
        bool pointsInfoCreated = boundaryShape.GetSlices(point1, point2, out shapePoints1, out shapePoints2, out switchLeftRight);
        if (!pointsInfoCreated)
        {
            return false;
        }

        // Shared scratch list, refilled here and read at the end of SliceObjectsOnShape for this
        // same cut.
        tmpStarsToSlice.Clear();
        List<Star> stars = boundaryShape.stars;

        // Calclulate stars to slice
        if (stars != null && stars.Count > 0)
        {
            foreach (Star star in stars)
            {
                // Sliceable stars whose slice circle touches the chord are cut with the piece.
                if (!star.sliceable ||
                    !iSlash.Math.CircleCollidesSegment(star.position, star.radiusForSlice, slicePoint1, slicePoint2))
                {
                    continue;
                }

                tmpStarsToSlice.Add(star);
            }
        }

        // Rotation support - slice points and shape pieces are rotated back with the shape rotation
        Vector2 rotatedSlicePoint1, rotatedSlicePoint2;
        ShapePoint[] rotatedShapePoints1, rotatedShapePoints2;
        // Undoes the shape's rotation so the top/bottom choice and the forces work in an upright
        // frame.
        if (boundaryShape.rotationAngle != 0)
        {
            // Rotation Point
            float rad = -boundaryShape.rotationAngle * Mathf.Deg2Rad;
            // Example at rotation 90: cos 0 and sin -1 turn (1,0) into (0,1).
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            rotatedSlicePoint1 = new Vector2(slicePoint1.x * cos + slicePoint1.y * sin, -slicePoint1.x * sin + slicePoint1.y * cos);
            rotatedSlicePoint2 = new Vector2(slicePoint2.x * cos + slicePoint2.y * sin, -slicePoint2.x * sin + slicePoint2.y * cos);

            // Rotation Shapes
            rotatedShapePoints1 = new ShapePoint[shapePoints1.Length];
            for (int i = 0; i < shapePoints1.Length; i++)
            {
                rotatedShapePoints1[i] = new ShapePoint(shapePoints1[i].x * cos + shapePoints1[i].y * sin,
                                                        -shapePoints1[i].x * sin + shapePoints1[i].y * cos,
                                                        ShapePointType.Normal, i);
            }

            rotatedShapePoints2 = new ShapePoint[shapePoints2.Length];
            for (int i = 0; i < shapePoints2.Length; i++)
            {
                rotatedShapePoints2[i] = new ShapePoint(shapePoints2[i].x * cos + shapePoints2[i].y * sin,
                                                        -shapePoints2[i].x * sin + shapePoints2[i].y * cos,
                                                        ShapePointType.Normal, i);
            }
        }
        else
        {
            rotatedSlicePoint1 = slicePoint1;
            rotatedSlicePoint2 = slicePoint2;
            rotatedShapePoints1 = shapePoints1;
            rotatedShapePoints2 = shapePoints2;
        }

        bool isRemainingPart1, isRemainingPart2;
        DecideToRemaningPart(boundaryShape, tmpStarsToSlice, shapePoints1, shapePoints2, rotatedShapePoints1, rotatedShapePoints2,
                             rotatedSlicePoint1, rotatedSlicePoint2,
                             out isRemainingPart1, out isRemainingPart2);

        // Both of the shapes have stars to slice, we can slice them, but we don't want them.
        if (isRemainingPart1 && isRemainingPart2)
        {
            slashLineCtrl.ShowWarningLine(boundaryShape, slicePoint1, slicePoint2);
            soundManager.PlaySlashWrong();

            _slashSoundHelper.OnSlashInteruppted();

            created = false;
        }
        else if (boundaryShape.MeshDoesAllowCut(slicePoint1, slicePoint2, isRemainingPart1, switchLeftRight))
        {
            // After the swap, shapePoints2 is the piece that leaves and shapePoints1 the piece
            // that stays.
            if (!isRemainingPart1)
            {
                Ixtefen.Utils.Swap(ref shapePoints1, ref shapePoints2);
            }

            // Bounds of the removed part
            Rect shapeBounds = iSlash.Math.GetBound(shapePoints2);
            // A piece with zero width or height is not removed.
            if (shapeBounds.width > 0 && shapeBounds.height > 0)
            {
                Vector3 worldSlicePoint1 = boundaryShape.ShapeToWorldPoint(slicePoint1);
                Vector3 worldSlicePoint2 = boundaryShape.ShapeToWorldPoint(slicePoint2);
                float beforeSliceArea = boundaryShape.currentArea;

                Vector3 removedShapeForceOffset;
                // Force and torque come from the rotated slice points and rotated piece 2.
                RemovedShapeForce(rotatedSlicePoint1, rotatedSlicePoint2, slicePower, rotatedShapePoints2,
                                  out sliceForce, out sliceTorque, out removedShapeForceOffset);

                Vector3 force = sliceForce;
                Vector3 torque = sliceTorque;

                // Horizontal force is forced to at least 3 in size, keeping its sign (0 becomes +3).
                if (Mathf.Abs(force.x) < 3)
                {
                    force.x = force.x < 0 ? -3 : 3;
                }

                // Torque x is doubled, then both x and y are given a minimum size of 1. As with
                // force, the sign is kept.
                torque.x *= 2;
                if (Mathf.Abs(torque.x) < 1)
                {
                    torque.x = torque.x < 0 ? -1 : 1;
                }
                if (Mathf.Abs(torque.y) < 1)
                {
                    torque.y = torque.y < 0 ? -1 : 1;
                }

                // A shape already at or under its discard target sends the piece off with three
                // quarters of the force and torque.
                if (boundaryShape.areaPercentage <= boundaryShape.targetPercentToDiscard)
                {
                    force *= 0.75f;
                    torque *= 0.75f;
                }

                // Plane through the chord at the perspective camera's distance; CreateSlice and
                // star slicing both use it.
                tmpSlicePlanes[0] = iSlash.Math.MakeSlicePlane(
                    slicePoint1, slicePoint2, Mathf.Abs(cameraPerspective.transform.position.z));

                RemovedShape removedShape = boundaryShape.CreateSlice(slicePoint1, slicePoint2, ref shapePoints1, ref shapePoints2, isRemainingPart1,
                                  force, torque, removedShapeForceOffset,
                                  tmpSlicePlanes, isRemainingPart1, switchLeftRight);

                // Objects on the piece are moved only when CreateSlice returns a removed shape.
                if (removedShape != null)
                {
                    // Disable collider at the first moment
                    removedShape.EnableCollider(false, disableColliderForDuration);

                    // Check objects are inside the the removedShapePoints polygon - shapePoints2 is array of removed shape
                    SliceObjectsOnShape(boundaryShape, slicePoint1, slicePoint2, shapePoints2, removedShape, force, torque,
                                        removedShapeForceOffset,
                                        tmpSlicePlanes);
                }

                // The bonus is based on the area this chord removed against the original area.
                bonusCtrl.ThrowShapeBonus((beforeSliceArea - boundaryShape.currentArea), boundaryShape.originalArea,
                                           worldSlicePoint1, worldSlicePoint2, sliceForce);

                // The ray is drawn 0.01 in front of the shape face.
                slashLineCtrl.ShowSlashRay(_slashType, worldSlicePoint1, worldSlicePoint2, boundaryShape.frontZ - 0.01f);
                boundaryShape.ShowSlashParticles(slicePoint1, slicePoint2, sliceForce, removedShapeForceOffset);

                float sliceDistace = Vector2.Distance(slicePoint1, slicePoint2);
                // The sound varies with chord length in shape units.
                _slashSoundHelper.OnShapeSliced(sliceDistace);

                created = true;
            }
        }

        return created;
    }

    /// <summary>
    /// Carries objects with the removed piece: stars, iron edges, obstacles, pods, flamethrowers
    /// and wind blades inside it are kicked, edges and obstacles crossing the chord are cut, and
    /// stars on the chord are sliced.
    /// </summary>
    private void SliceObjectsOnShape(BoundaryShape boundaryShape, Vector2 slicePoint1, Vector2 slicePoint2,
                                     ShapePoint[] removedShapePoints, RemovedShape removedShape,
                                     Vector3 baseForce, Vector3 baseTorque, Vector3 removedShapeOffset, Plane[] slicePlanes)
    {
        /* Points of the points 1 and 2 - offseted for preventing edge problems */
        Vector2 deltaPoint = (slicePoint2 - slicePoint1).normalized * 0.1f;
        // The chord is lengthened by 0.1 at each end so objects on the edge are still cut.
        Vector2 point1 = slicePoint1 - deltaPoint;
        Vector2 point2 = slicePoint2 + deltaPoint;

        /* Stars */
        List<Star> stars = boundaryShape.stars;
        if (stars != null && stars.Count > 0)
        {
            for (var i = 0; i < stars.Count; i++)
            {
                Star star = stars[i];
                if (!iSlash.Math.PointInPolygon(star.position, removedShapePoints))
                {
                    continue;
                }

                star.transform.Translate(removedShapeOffset);
                star.Kick(GetRandomForceForKickedObject(baseForce),
                           baseTorque * Random.Range(0.15f, 0.3f));
                // The index steps back after each kick, so the loop advances only if Kick takes
                // the star out of boundaryShape.stars.
                i--;
            }
        }

        /* Iron Edges */
        List<IronEdge> ironEdges = boundaryShape.ironEdges;
        if (ironEdges != null && ironEdges.Count > 0)
        {
            for (var i = 0; i < ironEdges.Count; i++)
            {
                IronEdge ironEdge = ironEdges[i];

                RemovedObstacle removedObstacle;
                // An edge crossed by the chord splits and its cut-off part flies off; an uncut
                // edge whose centre lies in the piece flies off whole.
                bool createdRemovedObstacle = ironEdge.Slice(point1, point2, removedShapePoints, true, out removedObstacle);

                if (createdRemovedObstacle)
                {
                    removedObstacle.transform.Translate(removedShapeOffset);
                    removedObstacle.Kick(GetRandomForceForKickedObject(baseForce),
                               baseTorque * Random.Range(0.75f, 1.25f));
                }
                else if (iSlash.Math.PointInPolygon(ironEdge.position + ironEdge.center, removedShapePoints))
                {
                    ironEdge.transform.Translate(removedShapeOffset);
                    ironEdge.Kick(GetRandomForceForKickedObject(baseForce),
                               baseTorque * Random.Range(0.15f, 0.2f));
                    i--;
                }
            }
        }

        /* Runner Obstacles */
        List<Obstacle> obstacles = boundaryShape.obstacles;
        if (obstacles != null && obstacles.Count > 0)
        {
            for (var i = 0; i < obstacles.Count; i++)
            {
                Obstacle obstacle = obstacles[i];

                bool positionOffsetApplied = false;
                bool createdRemovedObstacle = obstacle.Slice(point1, point2, removedShapePoints, true,
                                                             out RemovedObstacle removedObstacle);
                if (createdRemovedObstacle)
                {
                    // For a cut moving obstacle, the piece offset applies when it is released,
                    // outside the remaining shape, or touching the outline.
                    if (obstacle.isMoving)
                    {
                        Vector3 obstaclePos = obstacle.position;
                        if (!obstacle.unbinded)
                        {
                            // PointInPolygon will not cover the situation, so we need CircleCollidesSegment
                            positionOffsetApplied = !boundaryShape.PointIsInside(obstaclePos) ||
                                                    iSlash.Math.CircleCollidesSegments(boundaryShape.shapePoints, obstaclePos, obstacle.collideRadius);
                        }
                        else
                        {
                            positionOffsetApplied = true;
                        }
                    }
                    else if (obstacle.shapeAreaPercentage < 0.1f)
                    {
                        // A static obstacle covering less than 10 % of the shape area also gets
                        // the offset.
                        positionOffsetApplied = true;
                    }

                    // if obstacle is located on the shape that will be hidden, don't apply extra offset
                    if (positionOffsetApplied)
                    {
                        obstacle.transform.Translate(removedShapeOffset);
                    }

                    if (removedObstacle != null)
                    {
                        removedObstacle.transform.Translate(removedShapeOffset);
                        removedObstacle.Kick(GetRandomForceForKickedObject(baseForce), baseTorque * Random.Range(0.15f, 0.2f));
                    }
                }
                else if (!obstacle.unbinded)
                {
                    // Rotating obstacles are tested by position alone, others by position plus
                    // centre.
                    if (iSlash.Math.PointInPolygon(obstacle.isRotating ? obstacle.position : obstacle.position + obstacle.center, removedShapePoints))
                    {
                        obstacle.transform.Translate(removedShapeOffset);
                        obstacle.Kick(GetRandomForceForKickedObject(baseForce),
                                   baseTorque * Random.Range(0.2f, 0.3f));
                        i--;
                    }
                }
            }
        }

        /* Electric Pods */
        List<ElectricPod> electricPods = boundaryShape.electricPods;
        if (electricPods != null && electricPods.Count > 0)
        {
            for (var i = 0; i < electricPods.Count; i++)
            {
                ElectricPod pod = electricPods[i];
                // Pods still bound to the shape move with the piece when inside it.
                if (!pod.unbinded && iSlash.Math.PointInPolygon(pod.position, removedShapePoints))
                {
                    pod.transform.Translate(removedShapeOffset);
                    pod.Kick(GetRandomForceForKickedObject(baseForce),
                               baseTorque * Random.Range(0.2f, 0.3f));
                    i--;
                }
            }
        }

        /* Flamethrowers */
        List<Flamethrower> flamethrowers = boundaryShape.flamethrowers;
        if (flamethrowers != null && flamethrowers.Count > 0)
        {
            for (var i = 0; i < flamethrowers.Count; i++)
            {
                Flamethrower flamethrower = flamethrowers[i];
                if (!flamethrower.unbinded && iSlash.Math.PointInPolygon(flamethrower.position, removedShapePoints))
                {
                    flamethrower.transform.Translate(removedShapeOffset);
                    flamethrower.Kick(GetRandomForceForKickedObject(baseForce),
                               baseTorque * Random.Range(0.2f, 0.3f));
                    i--;
                }
            }
        }

        /* Wind blade pods */
        List<WindBlade> windBlades = boundaryShape.windBlades;
        if (windBlades != null && windBlades.Count > 0)
        {
            for (int i = 0; i < windBlades.Count; i++)
            {
                WindBlade windBlade = windBlades[i];
                // Wind blades have no bound check here.
                if (iSlash.Math.PointInPolygon(windBlade.position, removedShapePoints))
                {
                    windBlade.transform.Translate(removedShapeOffset);
                    windBlade.Kick(GetRandomForceForKickedObject(baseForce),
                               baseTorque * Random.Range(0.2f, 0.3f));
                    i--;
                }
            }
        }

        /* Stars */
        if (tmpStarsToSlice.Count > 0)
        {
            // Stars on the chord, collected in CreateSlices, move with the piece and are split by
            // the slice plane.
            foreach (Star star in tmpStarsToSlice)
            {
                star.transform.Translate(removedShapeOffset);
                star.Slice(slicePlanes, baseForce, baseTorque);
            }
        }
    }

    /// <summary>
    /// Example: base (2, 5, -1) gives x 2.3..2.8, y 5.75..7 and z -1.5..-2.
    /// </summary>
    private Vector3 GetRandomForceForKickedObject(Vector3 baseForce)
    {
        return new Vector3(baseForce.x * Random.Range(1.15f, 1.4f),
                            baseForce.y * Random.Range(1.15f, 1.4f),
                            baseForce.z * Random.Range(1.5f, 2f));
    }

    // Generates forces to move slice and adjusts force and torque on shape
    // deep first approach - horizontal*vertical
    private void RemovedShapeForce(Vector2 point1, Vector2 point2, float power, ShapePoint[] shapePoints,
                                   out Vector3 force, out Vector3 torque, out Vector3 positionOffset)
    {
        // Turns a slice into launch force, torque and a z offset for the removed piece, choosing
        // one of four cases by the side of the line the piece lies on and by the slice angle.
        positionOffset = Vector3.zero;

        // The tangent of the slicing, normalized
        Vector3 tangent = new Vector3(point2.x - point1.x, point2.y - point1.y, 0).normalized;

        // This is the angle between left-right line and the slice
        float diff = Vector2.Distance(point1, point2);
        float diff2 = Mathf.Abs(point1.x - point2.x);
        // 0 for a vertical slice and π/2 for a horizontal one.
        float angle1 = Mathf.PI / 2 - Mathf.Acos(diff2 / diff);
        // Becomes π - angle1 when x and y change with the same sign (Mathf.Sign counts 0 as
        // positive): a horizontal slice stays at 90°, an upward vertical one becomes 180°, a
        // downward one stays 0°, and a 45° up-right slice becomes 135°.
        float angle2 = (Mathf.Sign(point2.x - point1.x) == Mathf.Sign(point2.y - point1.y)) ? (Mathf.PI - angle1) : angle1;

        // Above the line or below
        float aboveFlag = 1f;
        if (point1.x != point2.x)
        {
            float slope = (point2.y - point1.y) / (point2.x - point1.x);
            float b = point2.y - slope * point2.x;
            Vector2 center = iSlash.Math.GetShapeCenter(shapePoints);
            float calculatedY = slope * center.x + b;
            // -1 when the piece centre is below the line; a vertical slice keeps 1.
            aboveFlag = (center.y < calculatedY) ? -1 : 1;
        }

        // Addtional Force
        Vector3 forceMutiply = Vector3.one;
        float angleDegrees = angle2 * Mathf.Rad2Deg;
        force = new Vector3();
        // Pieces above the line, and all vertical slices, take this branch whatever the angle.
        if (aboveFlag > 0)
        {
            // Swipe is from left to right - left part is left
            force.x = Mathf.Clamp(aboveFlag * (sliceForceMin.x + Mathf.Cos(angle2) * (sliceForceMax.x - sliceForceMin.x)), sliceForceRangeXmin, sliceForceRangeXmax) * power;
            // Example with defaults, angle 90° and power 1: x = clamp(0) = 0 and y = 4 + 1 × 2 =
            // 6, with z random between -1 and -1.5.
            force.y = sliceForceMin.y + Mathf.Sin(angle2) * (sliceForceMax.y - sliceForceMin.y) * power;
            force.z = Random.Range(sliceForceMin.z, sliceForceMax.z);
            forceMutiply.y = 0;
        }
        else if (angleDegrees < 30f || angleDegrees > 150f)
        {
            // Vertical slice moves to left
            force.x = Mathf.Clamp(aboveFlag * (sliceForceMin.x + Mathf.Cos(angle2) * (sliceForceMax.x - sliceForceMin.x)), sliceForceRangeXmin, sliceForceRangeXmax) * power;
            force.y = sliceForceMin.y + Mathf.Sin(angle2) * (sliceForceMax.y - sliceForceMin.y) * power;
            force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
            forceMutiply.y = 0;
            // The branches for a piece below the line also shift it by -0.5 in z.
            positionOffset.z = -0.5f;
        }
        else if (angleDegrees < 80f || angleDegrees > 100f)
        {
            // Horizontal slice
            float angleRadForVerticalSlice = angleDegrees < 90 ? (angleDegrees + 90) * Mathf.Deg2Rad : (angleDegrees - 90) * Mathf.Deg2Rad;
            // Used between 30 and 80 or 100 and 150 degrees; angleRadForVerticalSlice turns 60°
            // into 150° and 120° into 30°.
            force.x = Mathf.Clamp(sliceForceMin.x + Mathf.Cos(angleRadForVerticalSlice) * (sliceForceMax.x - sliceForceMin.x), sliceForceRangeXmin, sliceForceRangeXmax) * power * 1.5f;
            force.y = sliceForceMin.y + Mathf.Sin(angleRadForVerticalSlice) * sliceForceMax.y * power;
            force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
            forceMutiply.y = 0;
            forceMutiply.z = 0;
            positionOffset.z = -0.5f;
        }
        else
        {
            // Circle Slice
            force.y = (sliceForceMin.y + Mathf.Sin(angle2) * sliceForceMax.y * power) * 0.5f;
            // Reached for a piece below the line at 80..100 degrees, which includes a horizontal
            // stroke at 90°.
            force.z = Random.Range(sliceForceMin.z, sliceForceMax.z) * 0.75f;
            if (point1.x > point2.x)
            {
                force.x = -force.x;
            }

            // About half the time the x torque sign flips; x torque gets half strength and y
            // torque double.
            forceMutiply.x = Random.Range(0f, 2f) < 1f ? -0.5f : 0.5f;
            forceMutiply.y = 2;
            forceMutiply.z = 0;

            positionOffset.z = -0.5f;
        }
        // Applied after the branch and its clamp, so x can exceed sliceForceRangeXmax by 40 %.
        force.x *= 1.4f;

        // Torque
        torque = new Vector3();
        // Example with defaults and power 1: torque.x is -(0 + 1) × forceMutiply.x, so -1 in the
        // first three branches and ∓0.5 in the last, before the sign check below.
        torque.x = -(sliceTorqueMin.x + sliceTorqueMax.x * power) * forceMutiply.x;
        // forceMutiply.y is 0 in the first three branches, so y torque comes from the last branch
        // only, doubled.
        torque.y = (sliceTorqueMin.y + Mathf.Cos(angle2) * (sliceTorqueMax.y - sliceTorqueMin.y) * power) * forceMutiply.y;
        // Z torque survives in the first two branches only; in the first at 90° it is 0.5 × power.
        torque.z = (sliceTorqueMin.z + Mathf.Sin(angle2) * (sliceTorqueMax.z - sliceTorqueMin.z) * power) * forceMutiply.z;

        // Resolve value issue with point1 and point2
        if (point1.y < point2.y)
        {
            // Upward strokes reverse the x torque.
            torque.x = -torque.x;
        }

        // Slice is From left to right - forwarPower is the opposite side
        if (tangent.x > 0)
        {
            // Strokes moving right reverse the y torque.
            torque.y = -torque.y;
        }
    }

    /// <summary>
    /// Ends the slice on one shape, dropping its stored crossing, and hides the trail.
    /// </summary>
    private void SliceCanceledOnShape(BoundaryShape boundaryShape)
    {
        ClearSliceVariablesOnShape(boundaryShape, false);
        slashTrail.Hide();
    }

    /// <summary>
    /// Ends slices on all shapes; with true, the current finger is ignored until it lifts.
    /// </summary>
    private void SliceInterrupted(bool waitUntilTouchUpToSlice = false)
    {
        _waitUntilTouchUpToSlice = waitUntilTouchUpToSlice;
        ClearAllSliceVariables();
        slashTrail.Hide();

        _slashSoundHelper.OnSlashInteruppted();
    }

    // On Shape variables

    private void ClearSliceVariablesOnShape(BoundaryShape boundaryShape, bool keepLastIntersection)
    {
        boundaryShape.firstIntOccured = false;
        boundaryShape.firstIntersectionTime = 0;
        boundaryShape.sliceTime = 0;
        if (!keepLastIntersection)
        {
            boundaryShape.lastIntersection = IntersectionPoint.zero;
        }
    }

    /// <summary>
    /// Same reset as ClearSliceVariablesOnShape over every shape in _boundaryShapes; by default
    /// stored crossings go too.
    /// </summary>
    private void ClearAllSliceVariables(bool keepLastIntersection = false)
    {
        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            boundaryShape.firstIntOccured = false;
            boundaryShape.firstIntersectionTime = 0;
            boundaryShape.sliceTime = 0;
            if (!keepLastIntersection)
            {
                boundaryShape.lastIntersection = IntersectionPoint.zero;
            }
        }
    }

    /// <summary>
    /// Checks the raw stroke against hazards released from this shape; a true result blocks the cut
    /// in CheckSlices.
    /// </summary>
    private bool CheckCollidesUnbindedShapeObjects(BoundaryShape boundaryShape, Vector2 point1, Vector2 point2)
    {
        bool returnVal = false;

        // There is only one cutter in the game that discharges from the shape when slashing
        // electric pods, flamethrowers, and obstacles can be cutter in this case
        if (CheckElectricityCollidesSegment(boundaryShape.electricPods, point1, point2, true))
        {
            returnVal = true;
        }
        else if (CheckFlamethrowerFlameCollidesSegment(boundaryShape.flamethrowers, point1, point2, true))
        {
            returnVal = true;
        }
        else
        {

            Vector3 collidePosition;
            Obstacle obstacle;
            IntersectionPoint iPoint;
            if (CheckObstaclesCollidesSegment(boundaryShape.obstacles, point1, point2, out obstacle, out iPoint, true))
            {
                // A burning obstacle damages and a cold one ricochets unless the slash is
                // PowerSlash.
                returnVal = HandleObstacleCollide(obstacle, point1, point2, iPoint);
                if (!returnVal)
                {
                    // Under PowerSlash the obstacle's stand can still stop the blade with a
                    // ricochet.
                    if (obstacle.StandCollideWithSegment(point1, point2, out collidePosition))
                    {
                        SliceCollidedWithIron(obstacle, collidePosition,
                                                   Mathf.Atan2(collidePosition.y - point1.y, collidePosition.x - point1.x) / Mathf.PI * 180.0f - 90f);
                        returnVal = true;
                    }
                    else
                    {
                        // Otherwise the released obstacle is cut along the stroke lengthened by
                        // 0.2 at each end, and returnVal stays false so the shape cut goes on.
                        Vector2 deltaPoint = (point2 - point1).normalized * 0.2f;
                        Vector2 offsettedPoint1 = point1 - deltaPoint;
                        Vector2 offsettedPoint2 = point2 + deltaPoint;
                        obstacle.Slice(offsettedPoint1, offsettedPoint2, null, false, out var removedObstacle);
                        if (removedObstacle != null)
                        {
                            // The cut-off piece is thrown with x 1..2 of random sign, y 3..6, z
                            // -1..-3 and a random spin.
                            removedObstacle.Kick(new Vector3(Random.Range(1f, 2f) * (Random.Range(0, 2) == 0 ? 1f : -1f),
                                                            Random.Range(3f, 6f), Random.Range(-1f, -3f)),
                                new Vector3(Random.Range(0f, 5f), Random.Range(0f, 5f), Random.Range(5f, 15f)));
                        }
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Turns the screen stroke into world points and checks released pods and flamethrowers across
    /// the level; a hit stops HandleTouch from cutting shapes.
    /// </summary>
    private bool CheckCollidesOutOfTheShapeObjects(Vector2 point1, Vector2 point2)
    {
        bool returnVal = false;

        Vector3 worldPoint1 = ScreenToWorldPoint(point1);
        Vector3 worldPoint2 = ScreenToWorldPoint(point2);

        // There is only one cutter in the game that discharges from the shape when slashing
        // electric pods, flamethrowers, and obstacles can be cutter in this case
        if (CheckElectricityCollidesSegment(_electricPods, worldPoint1, worldPoint2, true))
        {
            returnVal = true;
        }
        else if (CheckFlamethrowerFlameCollidesSegment(_flamethrowers, worldPoint1, worldPoint2, true))
        {
            returnVal = true;
        }

        return returnVal;
    }
    #endregion

    #region Score

    private void AddScore(float add)
    {
        SetScore(_score + add, true);
    }

    private void SetScore(float score, bool withAnimation)
    {
        _score = score;
        // Fires once per run and only when a previous best above 0 exists, so a first-ever game
        // shows no animation.
        if (!_isHighScoreAchieved && score > _lastHighScore && _lastHighScore > 0)
        {
            _isHighScoreAchieved = true;
            PlayHighScoreAnimation();
        }

        // The HUD gets the truncated integer.
        gameHud.scoreHud.SetScore((int)score, withAnimation);
    }

    private void UpdateBestScore(bool withAnimation)
    {
        gameHud.scoreHud.UpdateBestScore(withAnimation);
    }

    #endregion

    #region Coin
    public void OnCoinBonusCaught()
    {
        soundManager.Play("Coin Collect");
    }

    /// <summary>
    /// The coin is counted when its animation finishes, not when it is touched.
    /// </summary>
    public void OnCoinBonusCaughtAnimDidFinish()
    {
        gameHud.coinHud.PlayGlowAnimation();
        SetCoinCount(_coinCount + 1, false);
    }

    private void SetCoinCount(int coinCount, bool withAnimation)
    {
        _coinCount = coinCount;
        gameHud.coinHud.SetCoinCount(_coinCount, withAnimation);
    }
    #endregion

    #region Power Up callback

    // BonusController calls this delegate when a bonus controller is touched
    // It should be interrupted the slash wiith the bonus that means a finger
    // until touch release
    public void OnBonusTouched()
    {
        // Touching a bonus ends the current slice, and the same finger cannot cut until it lifts.
        SliceInterrupted(true);
    }

    /// <summary>
    /// Speed jumps to the power-up factor at once, while music pitch eases to 0.7 over 0.2 s.
    /// </summary>
    public void OnBuddhaPowerUpStart()
    {
        gameSpeed = PowerUpController.buddhaTimeFactor;
        MusicManager.Instance.SetPitch(0.7f, 0.2f);

        ShowBuddhaBonusWarning();
    }

    public void OnBuddhaPowerUpDidFinish()
    {
        // Speed eases back to 1 over 0.2 s.
        SetGameSpeed(1f, 0.2f);
        // After a slow-motion power-up, speed eases back up. CloseToTopUnseenFormations then
        // closes any gap left above the screen.
        MusicManager.Instance.SetPitch(1f, 0.2f);

        HideBuddhaBonusWarning();

        // Then shifts waiting formations down to the screen top when no shape is on screen.
        CloseToTopUnseenFormations();
    }

    public void OnBuddhaPowerUpTimerRewinded()
    {
        if (buddhaFx != null)
        {
            // Colour (1, 235/255, 128/255), about (1, 0.92, 0.50), over 0.5 s.
            buddhaFx.SetColor(new Color(255.0f / 255.0f, 235.0f / 255.0f, 128.0f / 255.0f), 0.5f);
        }
    }

    /// <summary>
    /// Unlike the normal finish, speed and pitch return to 1 without easing, and no formation shift
    /// runs.
    /// </summary>
    public void OnBuddhaPowerUpInterrupted()
    {
        gameSpeed = 1f;
        MusicManager.Instance.SetPitch(1f);

        HideBuddhaBonusWarning();
    }

    private void ShowBuddhaBonusWarning()
    {
        // Created on first use and reused until OnBuddhaWarningAnimDidFinish destroys it.
        if (buddhaFx == null)
        {
            GameObject fxObject = Instantiate(_assetManager.GetGameObject("Buddha Bonus Warning"));
            buddhaFx = fxObject.GetComponent<BuddhaFx>();
        }

        buddhaFx.Play();
    }

    private void HideBuddhaBonusWarning()
    {
        if (buddhaFx == null)
        {
            return;
        }

        // The object is destroyed in the completion callback, not here.
        buddhaFx.Stop(true, OnBuddhaWarningAnimDidFinish);
    }

    private void OnBuddhaWarningAnimDidFinish()
    {
        if (buddhaFx == null)
        {
            return;
        }

        Destroy(buddhaFx.gameObject);
        buddhaFx = null;
    }


    public void OnPowerUpShowStart() { }

    public void OnPowerUpShowEnd() { }
    #endregion

    #region Android button events

    /// <summary>
    /// Shows a pause popup without animation when the app goes to the background, unless already
    /// paused or an ad or popup is visible.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus &&
            !_isPaused &&
            !AdManager.Instance.isAnyAdVisible &&
            popupController.visiblePopupCount == 0)
        {
            ShowPausePopup(false);
        }
    }

    private void OnPhysicalBackButtonPressed()
    {
        // Requires touches enabled, so it does nothing while interaction is off, such as when
        // stopped or before StartGame enables it.
        if (!_isPaused && _touchesEnabled)
        {
            ShowPausePopup();
        }
    }

    #endregion

    #region Player lose life

    /// <summary>
    /// 1 until Awake replaces it from basic settings.
    /// </summary>
    private int _damageCountForGameOver = 1;

    /// <summary>
    /// Every call ends the current slice. Damage is applied at most once per grace window, a shield
    /// is used first when available, and the last life stops the game over 2 s.
    /// </summary>
    private void PlayerHadDamage(ObjectOnShape collidedObject, Vector3 damagePosition)
    {
        float currentTime = Time.unscaledTime;
        // Both windows must have passed: 0.5 s after a shield and 1 s after damage, in real time.
        // Example: after damage at 10.0 s, a hit at 10.6 s is ignored.
        if (currentTime - lastShieldUseTime > safeTimeAfterShieldUsage && currentTime - lastDamageTime > safeTimeAfterDamage)
        {
            // A shield takes the hit, and the damage counter and damage time stay unchanged.
            if (powerUpController.shieldCount > 0)
            {
                powerUpController.UseShieldPowerUp();
                lastShieldUseTime = currentTime;
            }
            else
            {
                lastDamageTime = currentTime;
                // The HUD is not updated here (changeHud false).
                SetDamageCount(_damageCount + 1, false);
                PlayDamageAnimation(damagePosition, 0.2f, OnDamageAnimationComplete);

                if (!HasEnoughLife())
                {
                    // The game over screens follow from OnDamageAnimationComplete.
                    StopGame(2f);
                }
            }

            // The hit flash, effect and shake play for shielded and unshielded hits alike.
            PlayHitAnimation(collidedObject, damagePosition);

            EventManager.PlayerCollided();
        }
        SliceInterrupted();
    }

    private void SetDamageCount(int count, bool changeHud = true, bool withAnimation = true)
    {
        _damageCount = count;

        if (changeHud)
        {
            gameHud.damageHud.SetDamageCount(count, withAnimation);
        }
    }

    /// <summary>
    /// Guarded by willGameOverScreensShow, so a second trigger is ignored until UseSaveMe or
    /// ResetGame clears it.
    /// </summary>
    private void ShowGameOverScreens(float delayForPopup, float slowDownTime = 1f)
    {
        if (willGameOverScreensShow)
        {
            return;
        }

        willGameOverScreensShow = true;

        powerUpController.StopImpermanentTimers();
        MusicManager.Instance.Stop();

        // Save-me gives a stop that can be resumed; otherwise the run ends.
        if (ShouldShowSaveMe())
        {
            StopGame(slowDownTime);
            ShowSaveMePopup(delayForPopup);
        }
        else
        {
            GameOver(true, delayForPopup, slowDownTime);
        }
    }

    /// <summary>
    /// Example: limit 3 with 2 hits gives true, with 3 hits false.
    /// </summary>
    private bool HasEnoughLife()
    {
        return _damageCount < _damageCountForGameOver;
    }

    #endregion

    #region Game Speed

    /// <summary>
    /// Scales timeScale and fixedDeltaTime together so physics steps keep pace: speed 0.5 gives 0.5
    /// and 0.008.
    /// </summary>
    public void SetGameSpeed(float speed)
    {
        // Repeated values return early, which is why Awake's first call with 1 needs _gameSpeed to
        // start at 0.
        if (speed == _gameSpeed)
            return;

        _gameSpeed = speed;

        Time.fixedDeltaTime = ORIGINAL_FIXED_DELTA * speed;
        Time.timeScale = ORIGINAL_TIME_SCALE * speed;
    }

    /// <summary>
    /// Tweens the gameSpeed property by name, so each tween step passes through the instant
    /// overload.
    /// </summary>
    public void SetGameSpeed(float newSpeed, float time)
    {
        HOTween.To(this, time, new TweenParms().Prop("gameSpeed", newSpeed));
    }

    #endregion

    #region Save Me

    private void ShowGameOverPopup(float delay)
    {
        StartCoroutine(_ShowGameOverPopup(delay));
    }

    private IEnumerator _ShowGameOverPopup(float delay)
    {
        // Waits in real time, since the game is slowing toward 0.
        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

        Popup popup = CreateGameOverPopup();
        popup.Show(true, true);
    }

    private Popup CreateGameOverPopup()
    {
        return PopupManager.CreateGameOver(this);
    }

    /// <summary>
    /// All must hold: a rewarded video ready, save-me enabled, enough meters, and the per-run cap
    /// not reached. A cap of 0 means no cap; a cap of 1 allows one offer per run.
    /// </summary>
    private bool ShouldShowSaveMe()
    {
        SaveMeSettings saveMeSettings = _dataManager.saveMeSettings;
        return AdManager.Instance.IsRewardedVideoReady(AdManager.RewardedVideoLocation.SaveMe) &&
               saveMeSettings.enabled &&
               _meters >= saveMeSettings.showAfterMeters &&
               (saveMeSettings.capInTheSameSession == 0 || saveMeSettings.capInTheSameSession > saveMeShowCountInTheSameSession);
    }

    private void ShowSaveMePopup(float delay)
    {
        StartCoroutine(_ShowSaveMePopup(delay));
    }

    private IEnumerator _ShowSaveMePopup(float delay)
    {
        // Counted before the delay, so the cap already includes a popup still waiting to show.
        saveMeShowCountInTheSameSession++;

        yield return Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay);

        Popup popup = PopupManager.CreateSaveMe(this);
        popup.Show(true, true);
    }

    public void OnSaveMeUsedOnHelperPopup(Popup saveMePopup)
    {
        // UseSaveMe runs by name when the popup closes.
        saveMePopup.SetCloseCallBack(gameObject, "UseSaveMe");
    }

    public void OnSaveMeDismissedOnHelperPopup(Popup saveMePopup)
    {
        // Ends the run without its own popup, then chains the game over popup after the save-me
        // one.
        GameOver(false, 0f, 1f);
        saveMePopup.SetNextPopup(CreateGameOverPopup(), true);
    }

    // Removes the objects that are under the top of the screen
    private void RemoveAllItems()
    {
        // Clears the objects below the screen top with smoke so the resumed run starts clear.
        float topPositionY = Device.orthoScreenHeight * 0.5f / Device.contentScale;

        /* Shapes */
        List<BoundaryShape> shapesToRemove = BoundaryShapesUnderPositionY(topPositionY);
        if (shapesToRemove != null)
        {
            foreach (BoundaryShape boundaryShape in shapesToRemove)
            {
                RemoveObjectSmoke smoke = Instantiate(_assetManager.GetGameObject("Remove Object Smoke")).GetComponent<RemoveObjectSmoke>();
                smoke.Play(boundaryShape);
                // Taken out of _boundaryShapes first; the loop runs over the separate
                // shapesToRemove list, so this does not disturb it.
                DetachObject(boundaryShape);
                boundaryShape.Destroy();
            }
        }

        /* Electric Pods */
        for (int i = 0; i < _electricPods.Count; i++)
        {
            ElectricPod pod = _electricPods[i];
            if (pod.position.y < topPositionY)
            {
                RemoveObjectSmoke smoke = Instantiate(_assetManager.GetGameObject("Remove Object Smoke")).GetComponent<RemoveObjectSmoke>();
                smoke.Play(pod.position);
                pod.Destroy();
                // The index steps back, so the loop advances only if pod.Destroy takes the pod out
                // of _electricPods.
                i--;
            }
        }

        /* Flamethrowers */
        for (int i = 0; i < _flamethrowers.Count; i++)
        {
            Flamethrower flamethrower = _flamethrowers[i];
            if (flamethrower.position.y < topPositionY)
            {
                RemoveObjectSmoke smoke = Instantiate(_assetManager.GetGameObject("Remove Object Smoke")).GetComponent<RemoveObjectSmoke>();
                smoke.Play(flamethrower.position);
                flamethrower.Destroy();
                // Same stepping as the pod loop: it advances only if flamethrower.Destroy takes
                // the entry out of _flamethrowers.
                i--;
            }
        }

        // Shifts the remaining formations down toward the screen top when none is visible.
        CloseToTopUnseenFormations();
    }

    private void UseSaveMe()
    {
        RemoveAllItems();
        // At the limit one damage is forgiven, leaving one life, and the HUD updates with
        // animation.
        if (_damageCount >= _damageCountForGameOver)
        {
            SetDamageCount(_damageCount - 1);
        }

        PlayGameplayMusic();
        // Lets the game over screens appear again later in this run.
        willGameOverScreensShow = false;
        // Play resumes after 1.25 s of real time.
        StartCoroutine(ResumeAfterSaveMe(1.25f));
    }

    private IEnumerator ResumeAfterSaveMe(float delay)
    {
        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

        // Restores status Playing and the speed saved by StopGame.
        ResumeStoppedGame();
        balloon.Inflate(0f);
    }

    /// <summary>
    /// Returns null when no shape has passed the line.
    /// </summary>
    private List<BoundaryShape> BoundaryShapesUnderPositionY(float y)
    {
        List<BoundaryShape> resultboundaryShapes = null;
        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            if (boundaryShape.IsPassedPositionY(y))
            {
                if (resultboundaryShapes == null)
                {
                    resultboundaryShapes = new List<BoundaryShape>();
                }

                resultboundaryShapes.Add(boundaryShape);
            }
        }

        return resultboundaryShapes;
    }
    #endregion

    #region Pause game

    public void OnPauseButtonPressed()
    {
        ShowPausePopup();
    }

    /// <summary>
    /// One flag controls both show parameters.
    /// </summary>
    private void ShowPausePopup(bool withAnimation = true)
    {
        Popup pausePopup = PopupManager.CreatePause(this);
        pausePopup.Show(withAnimation, withAnimation);
    }

    #endregion

    #region Game animations

    private void PlayHitAnimation(ObjectOnShape collidedObject, Vector3 position)
    {
        _cameraFade.FadeFrom(0.6f, 0.1f);

        /* Show damage effect */
        position.z -= 0.1f;

        StartHitAnimation hitAnimation =
            Instantiate(_assetManager.GetGameObject("Star Hit Anim")).GetComponent<StartHitAnimation>();
        hitAnimation.Init(this);
        // Parented to the hit shape's fx container so it moves with the shape; hits off any shape
        // use the global container.
        hitAnimation.transform.parent = collidedObject.boundaryShape != null ? collidedObject.boundaryShape.fxContainer : fxContainer;
        hitAnimation.transform.position = position;
        // Random spin between 0 and 360 degrees.
        hitAnimation.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(0f, 360));

        soundManager.Play("Damage");

        if (collidedObject.boundaryShape != null)
        {
            collidedObject.boundaryShape.Shake(0.15f, 0.4f);
        }
        else
        {
            // Hits off any shape shake every shape and the background, using unscaled time.
            ShakeAllShapes(0.15f, 0.4f, 0f, true);
        }

        HapticFeedback.Impact();
    }

    /// <summary>
    /// Plays the damage effect only when there is more than one life; with a single life the
    /// callback runs at once.
    /// </summary>
    private void PlayDamageAnimation(Vector3 position, float delay, DamageAnimation.OnAnimationComplete onAnimationComplete)
    {
        if (_damageCountForGameOver > 1)
        {
            position.y += 0.1f;
            position.z -= 0.1f;

            GameObject damageAnimationObject = _assetManager.GetGameObject("Damage Animation");
            DamageAnimation damageAnimation = Instantiate(damageAnimationObject).GetComponent<DamageAnimation>();
            damageAnimation.Init(this, delay, onAnimationComplete);
            damageAnimation.transform.position = position;
        }
        else
        {
            if (onAnimationComplete != null)
            {
                onAnimationComplete();
            }
        }
    }

    private void OnDamageAnimationComplete()
    {
        // After the last allowed hit, the final sound plays and the game over screens follow 2.5 s
        // later.
        if (!HasEnoughLife())
        {
            soundManager.Play("Damage Final");

            ShowGameOverScreens(2.5f);
        }
    }

    private void PlayHighScoreAnimation()
    {
        HighScoreAnimation anim = Instantiate(_assetManager.GetGameObject("High Score Animation")).GetComponent<HighScoreAnimation>();
        // Centred horizontally, with its top 0.3 below the screen's top margin, at z -0.1.
        anim.transform.position = new Vector3(0f, Device.orthoScreenHeight * 0.5f - anim.size.y * 0.5f - 0.3f - Device.screenMargin.top, -0.1f);
        anim.Play();
    }

    #endregion

    #region Others

    /// <summary>
    /// Shakes every shape with the given settings, then the background.
    /// </summary>
    public void ShakeAllShapes(float magnitude, float time, float maxMagnitudeTime = 0f, bool useUnsacledTime = false)
    {
        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            boundaryShape.Shake(magnitude, time, maxMagnitudeTime, false, useUnsacledTime);
        }

        ShakeBackground(magnitude, time, maxMagnitudeTime, useUnsacledTime);
    }

    public void ShakeBackground(float magnitude, float time, float maxMagnitudeTime = 0f, bool useUnsacledTime = false)
    {
        _bg.Shake(magnitude, time, maxMagnitudeTime, useUnsacledTime);
    }

    /// <summary>
    /// Low-pass filters the tilt, clamped to ±accelerationLimit, and pans shapes, background and
    /// balloon when the filtered value changed. Example with limit 0.5 and factor 0.3: tilt 1 from
    /// rest gives ax 0.15 and orientation 0.3.
    /// </summary>
    private void UpdateAccelerometer()
    {
        float lastOrientation = ax;

        ax = Mathf.Clamp(Input.acceleration.x, -accelerationLimit, accelerationLimit) *
            accelerometerFilteringFactor + (1 - accelerometerFilteringFactor) * ax;
        if (lastOrientation != ax)
        {
            float orientation = ax / accelerationLimit;
            foreach (BoundaryShape boundaryShape in _boundaryShapes)
            {
                boundaryShape.Rotate(orientation);
            }

            _bg.Pan(orientation);
            balloon.Pan(orientation);
        }
    }

    private void PlayGameplayMusic()
    {
        MusicManager.Instance.Play("Gameplay");
    }

    #endregion

    private Vector3 ScreenToWorldPoint(Vector2 Point)
    {
        // Projects at a fixed depth of 9.865 in front of the perspective camera, used for the
        // trail and for hazard checks.
        return cameraPerspective.ScreenToWorldPoint(new Vector3(Point.x, Point.y, 9.865f));
    }

    private void UpdatePlayTime(float delta)
    {
        _playTime += delta;
    }

    #region Touch Events
    
    /// <summary>
    /// The first sample sets both positions to the press point, so the first move segment starts
    /// there.
    /// </summary>
    private void OnTouchStart(Gesture gesture)
    {
        if (!_touchesEnabled || _waitUntilTouchUpToSlice)
        {
            return;
        }

        touchPosition = lastTouchPosition = gesture.startPosition;
        Vector3 worldTouchPosition = ScreenToWorldPoint(touchPosition);
        slashTrail.Draw(worldTouchPosition);

        foreach (BoundaryShape boundaryShape in _boundaryShapes)
        {
            // A new stroke may again pull its first inside point back in CheckSlices.
            boundaryShape.firstPointOnShapeExtendFlag = false;
        }

        _slashSoundHelper.OnTouchStart(touchPosition);
    }

    /// <summary>
    /// Called while the finger is held; ignored after an interruption until the finger lifts.
    /// </summary>
    private void OnTouchDown(Gesture gesture)
    {
        if (!_touchesEnabled || _waitUntilTouchUpToSlice)
        {
            return;
        }

        HandleTouch(gesture.position);
    }

    /// <summary>
    /// Handles the last point unless waiting, then ends every slice and clears the wait flag so the
    /// next press can cut.
    /// </summary>
    private void OnTouchUp(Gesture gesture)
    {
        if (!_touchesEnabled)
        {
            return;
        }

        if (!_waitUntilTouchUpToSlice)
        {
            HandleTouch(gesture.position);
        }

        ClearAllSliceVariables();
        slashTrail.Hide();

        _slashSoundHelper.OnTouchEnd(touchPosition);

        _waitUntilTouchUpToSlice = false;
    }

    /// <summary>
    /// Stores the new sample and, while Playing and after real movement, cuts shapes along the
    /// segment and updates trail and sound.
    /// </summary>
    private void HandleTouch(Vector3 position)
    {
        // Samples above 93 % of Screen.height are ignored: on a screen 1920 pixels tall, y above
        // 1785.6.
        if (position.y > Screen.height * 0.93f)
        {
            return;
        }

        lastTouchPosition = touchPosition;
        touchPosition = position;

        if (_status == GameStatus.Playing)
        {
            // Movement under 0.01 pixels on both axes is ignored.
            if (Mathf.Abs(touchPosition.x - lastTouchPosition.x) > 0.01f ||
                Mathf.Abs(touchPosition.y - lastTouchPosition.y) > 0.01f)
            {
                // Released hazards anywhere can block the whole stroke; the tutorial skips this.
                bool outterCutterCollide = !_isTutorialEnabled && CheckCollidesOutOfTheShapeObjects(lastTouchPosition, touchPosition);
                if (!outterCutterCollide)
                {
                    foreach (BoundaryShape boundaryShape in _boundaryShapes)
                    {
                        Vector2 currentPointOnShape = boundaryShape.ScreenToShapePoint(touchPosition);
                        Vector2 lastPointOnShape = boundaryShape.ScreenToShapePoint(lastTouchPosition);

                        CheckSlices(boundaryShape, lastPointOnShape, currentPointOnShape);
                    }

                    // All passing shape counld be detached after looping throw boundaryShapes
                    // so a loop bug could not occured
                    if (_boundaryShapesToDetach.Count > 0)
                    {
                        // Shapes marked during the loop are removed only now, since changing
                        // _boundaryShapes inside the foreach would throw.
                        foreach (BoundaryShape boundaryShape in _boundaryShapesToDetach)
                        {
                            DetachObject(boundaryShape);
                        }
                        _boundaryShapesToDetach.Clear();
                    }
                }
                
                slashTrail.Draw(ScreenToWorldPoint(touchPosition));
                _slashSoundHelper.OnTouchMove(touchPosition);
            }
        }
    }

    private void On_ButtonUp(Button button)
    {
        if (!_touchesEnabled)
        {
            return;
        }
    }

    #endregion

    #region Interactions

    /// <summary>
    /// Touch, bonuses and HUD switch together; turning them off also hides the trail.
    /// </summary>
    private void SetInteractionEnabled(bool enabled)
    {
        SetTouchesEnabled(enabled);
        bonusCtrl.SetInteractionEnabled(enabled);
        gameHud.SetInteractionEnabled(enabled);

        if (!enabled)
        {
            slashTrail.Hide();
        }
    }

    private void SetTouchesEnabled(bool enabled)
    {
        _touchesEnabled = enabled;

        if (enabled)
        {
            // Turning touch on starts from clean slice state so an old stroke does not carry on.
            ClearAllSliceVariables();
        }
    }

    #endregion

    #region Popup Layer Callbacks

    /// <summary>
    /// Pauses the game and lets only the main camera receive touches while popups are up.
    /// </summary>
    private void OnPopupLayerVisible()
    {
        PauseGame();

        _easyTouch.touchCameras.Clear();
        EasyTouch.AddCamera(Camera.main, false);
    }

    private void OnPopupLayerInvisible()
    {
        // After game over the pause count is released but the game stays paused.
        bool animationsEnabled = _status != GameStatus.GameOver;

        ResumeGame(animationsEnabled, !animationsEnabled);

        List<ECamera> cams = _easyTouch.touchCameras;
        cams.Clear();
        foreach (var cam in defaultTouchCameras)
            cams.Add(cam);
    }
    #endregion

    public void DetachObject(DeathRing deathRing)
    {

    }

    public void DetachObject(DeathStick deathStick)
    {

    }

    public void DetachObject(Dragon dragon)
    {

    }

    #region Enable - Disable - Destroy

    /// <summary>
    /// Subscriptions mirror UnregisterEvents, so both lists must change together.
    /// </summary>
    private void OnEnable()
    {
        EventManager.OnPopupLayerVisible += OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible += OnPopupLayerInvisible;

        EventManager.OnMainMenuTransitionStart += OnMainMenuTransitionStart;
        EventManager.OnThemeAssetsReady += OnThemeAssetsReady;

        EventManager.OnTutorialStart += OnTutorialStart;
        EventManager.OnTutorialComplete += OnTutorialComplete;


        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_TouchDown += OnTouchDown;
        EasyTouch.On_TouchUp += OnTouchUp;

        EventManager.OnPhysicalBackButtonPressed += OnPhysicalBackButtonPressed;
    }

    void OnDisable()
    {
        UnregisterEvents();
    }

    /// <summary>
    /// Restores music pitch, clears the static cameras and unsubscribes before sending
    /// GameLevelQuited.
    /// </summary>
    private void OnDestroy()
    {
        if (MusicManager.Instance != null) {
            MusicManager.Instance.SetPitch(1);
        }

        cameraPerspective = null;
        cameraOrthographic = null;

        UnregisterEvents();

        // The game level is left: the FPS check reports what it measured.
        EventManager.GameLevelQuited();
    }

    private void UnregisterEvents()
    {
        EventManager.OnPopupLayerVisible -= OnPopupLayerVisible;
        EventManager.OnPopupLayerInvisible -= OnPopupLayerInvisible;

        EventManager.OnMainMenuTransitionStart -= OnMainMenuTransitionStart;
        EventManager.OnThemeAssetsReady -= OnThemeAssetsReady;

        EventManager.OnTutorialStart -= OnTutorialStart;
        EventManager.OnTutorialComplete -= OnTutorialComplete;

        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_TouchDown -= OnTouchDown;
        EasyTouch.On_TouchUp -= OnTouchUp;

        EventManager.OnPhysicalBackButtonPressed -= OnPhysicalBackButtonPressed;
    }

    #endregion

    #region Debug

    // Using for settings that are played with touching right up conner :)
    private void LoadSettings()
    {
        // Each stored debug value overrides the inspector default only when its key exists; flags
        // are stored as the strings 1 and 0.
        if (PlayerPrefs.HasKey("Debug_MinAreaToDiscardShape"))
        {
            minAreaToDiscardShape = PlayerPrefs.GetFloat("Debug_MinAreaToDiscardShape");
        }

        if (PlayerPrefs.HasKey("Debug_MinPercentangeToDiscardShape"))
        {
            minPercentageToDiscardShape = PlayerPrefs.GetFloat("Debug_MinPercentangeToDiscardShape");
        }

        if (PlayerPrefs.HasKey("Debug_MaxPercentageDiffToChoiceTopPieceToRemove"))
        {
            maxPercentageDiffToChoiceTopPieceToRemove = PlayerPrefs.GetFloat("Debug_MaxPercentageDiffToChoiceTopPieceToRemove");
        }

        if (PlayerPrefs.HasKey("Debug_BaseFormationSpeed"))
        {
            baseFormationSpeed = PlayerPrefs.GetFloat("Debug_BaseFormationSpeed");
        }

        if (PlayerPrefs.HasKey("Debug_FormationAccelerationSpeed"))
        {
            formationAccelerationSpeed = PlayerPrefs.GetFloat("Debug_FormationAccelerationSpeed");
        }

        if (PlayerPrefs.HasKey("Debug_MaxFormationSpeed"))
        {
            maxFormationSpeed = PlayerPrefs.GetFloat("Debug_MaxFormationSpeed");
        }

        if (PlayerPrefs.HasKey("Debug_FormationWaveEnabled"))
        {
            _formationController.isFormationWaveEnabled = PlayerPrefs.GetString("Debug_FormationWaveEnabled") == "1";
        }

        if (PlayerPrefs.HasKey("Debug_SpaceBetweenFormations"))
        {
            spaceBetweenFormations = PlayerPrefs.GetFloat("Debug_SpaceBetweenFormations");
        }

        if (PlayerPrefs.HasKey("Debug_SlicePercentMultiForScore"))
        {
            slicePercentMultiForScore = PlayerPrefs.GetInt("Debug_SlicePercentMultiForScore");
        }

        if (PlayerPrefs.HasKey("Debug_ReduceAlphaForRemovingPiece"))
        {
            reduceAlphaForRemovingPiece = PlayerPrefs.GetString("Debug_ReduceAlphaForRemovingPiece") == "1";
        }

        if (PlayerPrefs.HasKey("Debug_QualityLevel"))
        {
            qualityLevel = PlayerPrefs.GetInt("Debug_QualityLevel");
        }

        if (PlayerPrefs.HasKey("Debug_MinSecToGenerateCoinBonus"))
        {
            bonusCtrl.minSecToGenerateFallingBonus = PlayerPrefs.GetFloat("Debug_MinSecToGenerateCoinBonus");
        }

        if (PlayerPrefs.HasKey("Debug_MaxSecToGenerageCoinBonus"))
        {
            bonusCtrl.maxSecToGenerateFallingBonus = PlayerPrefs.GetFloat("Debug_MaxSecToGenerageCoinBonus");
        }

        if (PlayerPrefs.HasKey("Debug_MinSecToGenerateShapeBonus"))
        {
            bonusCtrl.minSecToGenerateShapeBonus = PlayerPrefs.GetFloat("Debug_MinSecToGenerateShapeBonus");
        }

        if (PlayerPrefs.HasKey("Debug_MaxSecToGenerateShapeBonus"))
        {
            bonusCtrl.maxSecToGenerateShapeBonus = PlayerPrefs.GetFloat("Debug_MaxSecToGenerateShapeBonus");
        }

        if (PlayerPrefs.HasKey("Debug_MinShapePercentageForShapeBonus"))
        {
            bonusCtrl.minShapePercentageForShapeBonus = PlayerPrefs.GetFloat("Debug_MinShapePercentageForShapeBonus");
        }

        if (PlayerPrefs.HasKey("Debug_CoinBonusSpeed"))
        {
            bonusCtrl.fallingBonusSpeed = PlayerPrefs.GetFloat("Debug_CoinBonusSpeed");
        }

        // Quality is applied whether or not its key existed; the default 3 selects High.
        SetQualitySettings(qualityLevel);
    }

    /// <summary>
    /// Writes the same keys LoadSettings reads, including bonus timing from bonusCtrl, and saves
    /// PlayerPrefs at once.
    /// </summary>
    private void SaveSettings()
    {
        PlayerPrefs.SetFloat("Debug_MinAreaToDiscardShape", minAreaToDiscardShape);
        PlayerPrefs.SetFloat("Debug_MinPercentangeToDiscardShape", minPercentageToDiscardShape);
        PlayerPrefs.SetFloat("Debug_MaxPercentageDiffToChoiceTopPieceToRemove", maxPercentageDiffToChoiceTopPieceToRemove);
        PlayerPrefs.SetFloat("Debug_BaseFormationSpeed", baseFormationSpeed);
        PlayerPrefs.SetFloat("Debug_FormationAccelerationSpeed", formationAccelerationSpeed);
        PlayerPrefs.SetFloat("Debug_MaxFormationSpeed", maxFormationSpeed);
        PlayerPrefs.SetString("Debug_FormationWaveEnabled", _formationController.isFormationWaveEnabled ? "1" : "0");
        PlayerPrefs.SetFloat("Debug_SpaceBetweenFormations", spaceBetweenFormations);
        PlayerPrefs.SetInt("Debug_SlicePercentMultiForScore", slicePercentMultiForScore);
        PlayerPrefs.SetString("Debug_ReduceAlphaForRemovingPiece", reduceAlphaForRemovingPiece ? "1" : "0");
        PlayerPrefs.SetInt("Debug_QualityLevel", qualityLevel);
        PlayerPrefs.SetFloat("Debug_MinSecToGenerateCoinBonus", bonusCtrl.minSecToGenerateFallingBonus);
        PlayerPrefs.SetFloat("Debug_MaxSecToGenerageCoinBonus", bonusCtrl.maxSecToGenerateFallingBonus);
        PlayerPrefs.SetFloat("Debug_MinSecToGenerateShapeBonus", bonusCtrl.minSecToGenerateShapeBonus);
        PlayerPrefs.SetFloat("Debug_MaxSecToGenerateShapeBonus", bonusCtrl.maxSecToGenerateShapeBonus);
        PlayerPrefs.SetFloat("Debug_MinShapePercentageForShapeBonus", bonusCtrl.minShapePercentageForShapeBonus);
        PlayerPrefs.SetFloat("Debug_CoinBonusSpeed", bonusCtrl.fallingBonusSpeed);
        PlayerPrefs.Save();
    }

    // Stops game and interactions and shows some controllers for game tweak
    public void ShowGUI()
    {
        // A second call is ignored while the panel is open; opening pauses the game.
        if (isGUIVisible)
        {
            return;
        }

        isGUIVisible = true;

        ClearAllSliceVariables();

        PauseGame();
    }

    /// <summary>
    /// Draws the tweak panel while isGUIVisible is set; sliders and fields write straight into the
    /// live settings each frame.
    /// </summary>
    private void OnGUI()
    {
        if (!isGUIVisible)
        {
            return;
        }

        // Matrix
        var oldMatrix = GUI.matrix;
        // The scaled GUI matrix is swapped back at the end.
        GUI.matrix = Ixtefen.Utils.GetGUIMatrix();

        // Style
        GUIStyle labelStyle = new GUIStyle();
        labelStyle.fontSize = 17;
        labelStyle.normal.textColor = Color.white;


        float left = 5;
        float top = 50;
        float controllerWidth = 500;
        float controllerHeight = 20;

        // Background
        GUI.Box(new Rect(left, top, controllerWidth + 10, 900), string.Empty);

        // Offset
        left += 5f;
        top += 5;

        // Min Area To Discard Shape
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Min Area To Destory: " + minAreaToDiscardShape.ToString(), labelStyle);
        minAreaToDiscardShape = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), minAreaToDiscardShape, 0f, 6f);
        top += 40;

        // Min Percentage To Discard Shape
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Min Percent To Destroy: " + minPercentageToDiscardShape.ToString(), labelStyle);
        minPercentageToDiscardShape = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), minPercentageToDiscardShape, 0f, 1f);
        top += 40;

        // Choice Top Piece To Remove - Circumambient oclock graphics
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Max Percent Diff To Choice Top Piece To Remove: " + maxPercentageDiffToChoiceTopPieceToRemove.ToString(), labelStyle);
        maxPercentageDiffToChoiceTopPieceToRemove = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), maxPercentageDiffToChoiceTopPieceToRemove, 0f, 1f);
        top += 55;

        // Base Speed
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Base Speed: " + baseFormationSpeed, labelStyle);
        baseFormationSpeed = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), baseFormationSpeed, 0f, 10f);
        top += 40;

        // Acceleration
        var tmpAccSpeed = formationAccelerationSpeed * 10000f;
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Acceleration: " + tmpAccSpeed, labelStyle);
        tmpAccSpeed = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), tmpAccSpeed, 0f, 100f);
        // Acceleration is shown times 10000: 0.0002 appears as 2, and the 0..100 slider allows up
        // to 0.01.
        formationAccelerationSpeed = tmpAccSpeed / 10000f;
        top += 55;

        // Formation Wave
        GUI.Label(new Rect(left + 20, top, controllerWidth, controllerHeight), "Formation Wave", labelStyle);
        _formationController.isFormationWaveEnabled = GUI.Toggle(new Rect(left, top, controllerWidth, controllerHeight), _formationController.isFormationWaveEnabled, string.Empty);
        top += 40;

        // Max Speed
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Max Speed: " + maxFormationSpeed, labelStyle);
        maxFormationSpeed = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), maxFormationSpeed, 0f, 10f);
        top += 40;

        // Space Between Formations
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Space Between Formations: " + spaceBetweenFormations, labelStyle);
        spaceBetweenFormations = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), spaceBetweenFormations, 0f, 5f);
        top += 40;

        // Score Multiplier
        string tmpScoreMulti = slicePercentMultiForScore.ToString();
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Score Multiplier for Score", labelStyle);
        tmpScoreMulti = GUI.TextField(new Rect(left, top + 20, controllerWidth, controllerHeight), tmpScoreMulti);
        // int.TryParse writes 0 on failure, so an empty or non-numeric field sets the multiplier
        // to 0.
        int.TryParse(tmpScoreMulti, out slicePercentMultiForScore);
        top += 55;

        // Coin Generate Time
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Coin Generate Time", labelStyle);
        GUI.Label(new Rect(left, top + 20, controllerWidth, controllerHeight), "Min:", labelStyle);
        GUI.Label(new Rect(left + 200, top + 20, controllerWidth, controllerHeight), "Max:", labelStyle);
        var tmpCoinMin = bonusCtrl.minSecToGenerateFallingBonus.ToString();
        var tmpCoinMax = bonusCtrl.maxSecToGenerateFallingBonus.ToString();
        tmpCoinMin = GUI.TextField(new Rect(left + 50, top + 20, 100, controllerHeight), tmpCoinMin);
        tmpCoinMax = GUI.TextField(new Rect(left + 250, top + 20, 100, controllerHeight), tmpCoinMax);
        // The same holds for the coin times: text that does not parse sets them to 0.
        float.TryParse(tmpCoinMin, out bonusCtrl.minSecToGenerateFallingBonus);
        float.TryParse(tmpCoinMax, out bonusCtrl.maxSecToGenerateFallingBonus);
        top += 45;

        // Coin Speed
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Coin Speed: " + bonusCtrl.fallingBonusSpeed, labelStyle);
        bonusCtrl.fallingBonusSpeed = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), bonusCtrl.fallingBonusSpeed, 0f, 10f);
        top += 55;

        // Bonus Generate Time
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Bonus Generate Time", labelStyle);
        GUI.Label(new Rect(left, top + 20, controllerWidth, controllerHeight), "Min:", labelStyle);
        GUI.Label(new Rect(left + 200, top + 20, controllerWidth, controllerHeight), "Max:", labelStyle);
        var tmpBonusMin = bonusCtrl.minSecToGenerateShapeBonus.ToString();
        var tmpBonusMax = bonusCtrl.maxSecToGenerateShapeBonus.ToString();
        tmpBonusMin = GUI.TextField(new Rect(left + 50, top + 20, 100, controllerHeight), tmpBonusMin);
        tmpBonusMax = GUI.TextField(new Rect(left + 250, top + 20, 100, controllerHeight), tmpBonusMax);
        float.TryParse(tmpBonusMin, out bonusCtrl.minSecToGenerateShapeBonus);
        float.TryParse(tmpBonusMax, out bonusCtrl.maxSecToGenerateShapeBonus);
        top += 45;

        // Min Area for SHape Bonus
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Min Shape Area for Bonus: " + bonusCtrl.minShapePercentageForShapeBonus, labelStyle);
        bonusCtrl.minShapePercentageForShapeBonus = GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), bonusCtrl.minShapePercentageForShapeBonus, 0f, 10f);
        top += 55;

        // Reduce alpha
        GUI.Label(new Rect(left + 20, top, controllerWidth, controllerHeight), "Reduce Alpha for Removing Piece", labelStyle);
        reduceAlphaForRemovingPiece = GUI.Toggle(new Rect(left, top, controllerWidth, controllerHeight), reduceAlphaForRemovingPiece, string.Empty);
        top += 40;

        // Quality
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Quality Level: " + qualityLevel, labelStyle);
        // The cast truncates, so the slider reaches 3 only at its right end.
        qualityLevel = (int)GUI.HorizontalSlider(new Rect(left, top + 20, controllerWidth, controllerHeight), (float)qualityLevel, 1f, 3f);
        top += 55;

        // Test
        GUI.Label(new Rect(left, top, controllerWidth, controllerHeight), "Test Level", labelStyle);
        testFormationInput = GUI.TextField(new Rect(left, top + 20, controllerWidth, controllerHeight), testFormationInput);
        top += 55;

        // Buttons
        if (GUI.Button(new Rect(150, top, 100, 20), "LOAD LEVELS"))
        {
            // Reloads game data, closes the panel, releases its pause and restarts.
            _dataManager.UpdateGameData();

            isGUIVisible = false;
            ResumeGame();
            RestartGame();
        }

        if (GUI.Button(new Rect(300, top, 100, 20), "OK"))
        {
            // Apply quality settings
            SetQualitySettings(qualityLevel);

            SaveSettings();

            isGUIVisible = false;

            int testOutput = -1;
            // A number queues that level right after the restart; anything else just closes the
            // panel.
            if (!string.IsNullOrEmpty(testFormationInput) && int.TryParse(testFormationInput, out testOutput))
            {
                ResumeGame();
                RestartGame();

                // The typed level number is 1-based, kept within the levels there are.
                LevelData[] levels = _dataManager.GetLevels(Level.mainLevelKey);
                // The level number is clamped: 0 maps to the first level and a number past the end
                // to the last.
                AddFormationToQueue(levels[Mathf.Clamp(testOutput - 1, 0, levels.Length - 1)], _formationController.ShowFormationAsWave(_meters));

                Debug.Log("LEVEL ADDED TO QUEUE: " + testOutput);
            }
            else
            {
                ResumeGame();
            }

            testFormationInput = null;
        }

        GUI.matrix = oldMatrix;
    }

    /// <summary>
    /// 3 is High, 2 is Medium and any other value Low.
    /// </summary>
    private void SetQualitySettings(int aQualityLevel)
    {
        qualityLevel = aQualityLevel;
        string levelName = null;
        if (aQualityLevel == 3)
        {
            levelName = "High";
        }
        else if (aQualityLevel == 2)
        {
            levelName = "Medium";
        }
        else
        {
            levelName = "Low";
        }

        QualityManager.SetQuality(levelName);
    }

    #endregion

    #region Class variables

    // Game Constants
    private const int tryCountForLoop = 25;

    // Settings
    // Sum of the areas of the removed parts of shape.
    // If it's smaller than the minAreaToRemove, shape is not cut.
    [Space(5)]
    public float minAreaToDiscardShape = 2f;

    // The percent of the removed area.
    // If the removed area percentage is smaller than this value, shape is not cut.
    public float minPercentageToDiscardShape = 0.49f;

    // Two slices occurs, almost 50% of the area is removed from the game view.
    // The one of the part is like as the reverse clock face -
    // If this percentage is correct method decides to remove the part up the
    // cutting ray; top is preserved
    public float maxPercentageDiffToChoiceTopPieceToRemove = 0.6f;

    // Formation speed
    [Space(5)]
    public float baseFormationSpeed = 1.5f;
    /// <summary>
    /// Ceiling for base speed plus the accumulated extra speed.
    /// </summary>
    public float maxFormationSpeed = 2f;
    /// <summary>
    /// Added to the extra speed once per playing frame.
    /// </summary>
    public float formationAccelerationSpeed = 0.0002f;

    // Space between each formation
    public float spaceBetweenFormations = 1f;

    // If this value is true, each slice will reduce shape alpha. Otherwise object alpha will be changed if alpha of object lower than objectAlphaForRemvingShape value
    // NOTE: This is only for shapes. Shapes' alpha will be changed. If alpha is lower than min value (whole shape will be removed). Shake slices will be removed
    [Space(5)]
    public bool reduceAlphaForRemovingPiece = true;

    // Accelerometer
    [Header("Settings - Accelerometer")]
    public float accelerationLimit = 0.5f;
    /// <summary>
    /// Weight of the new reading in the low-pass filter; 1 would follow tilt with no smoothing.
    /// </summary>
    public float accelerometerFilteringFactor = 0.3f;

    // Slice
    // Min Slice Power For Slice Condition
    [Header("Settings - Slice")]
    public float minSlicePower = 0.2f;

    // Unit speed for slice power
    public float slicePowerUnitSpeed = 100f;


    // Slice score
    [Header("Settings - Score")]
    public int slicePercentMultiForScore = 50;

    // Slice direction
    [Space(5)]
    public float sliceForceRangeXmin = -2.5f;
    /// <summary>
    /// Clamp for force x before the final 1.4 factor.
    /// </summary>
    public float sliceForceRangeXmax = 2.5f;

    // Slice forces
    [Space(5)]
    public Vector3 sliceForceMin = new Vector3(0, 4, -1);
    /// <summary>
    /// Max x minus min x is the spread scaled by cos(angle); y and z set the lift and the depth
    /// range.
    /// </summary>
    public Vector3 sliceForceMax = new Vector3(4, 6, -1.5f);

    // Slice torques
    public Vector3 sliceTorqueMin = new Vector3(0, 0, 0);
    /// <summary>
    /// In the last force branch torque.y is cos(angle) × 75 × power, then doubled: at 80° and power
    /// 1 about 26.
    /// </summary>
    public Vector3 sliceTorqueMax = new Vector3(1, 75, 0.5f);

    /// <summary>
    /// Seconds the removed piece's collider stays off after a cut.
    /// </summary>
    [Header("Settings - Others")]
    public float disableColliderForDuration = 0.1f;

    #endregion

    // This flag enables us to test whether the game is jusr reseted and we can ignore all incoming reset requests
    private bool isGameJustReseted = false;

    /// <summary>
    /// Applied by SetQualitySettings; 3 maps to High.
    /// </summary>
    private int qualityLevel = 3;

    // Controls - interactions - slash, powerups vb.
    private bool _touchesEnabled = true;

    // Slice temporary variables

    // Last play time - game iteration
    private float lastIronHitPlayTime = 0;

    // We need this variable to use when the game is on pause or power up is on
    // When an power up is on, interaction is disabled.
    // When game proceeds again, the tap still touched becomes a problem.
    // It waits until the finger is departed.
    private bool _waitUntilTouchUpToSlice;

    // This list is the main information for checking the gesture points are
    // intersect with the shape
    private List<BoundaryShape> _boundaryShapes = new List<BoundaryShape>();
    /// <summary>
    /// Holds shapes marked during iteration; HandleTouch drains it.
    /// </summary>
    private List<BoundaryShape> _boundaryShapesToDetach = new List<BoundaryShape>();

    // All flamethrowers in the formations
    private List<Flamethrower> _flamethrowers = new List<Flamethrower>();

    // All electric pods in the formations
    private List<ElectricPod> _electricPods = new List<ElectricPod>();

    // Buddha bonus fx
    private BuddhaFx buddhaFx = null;

    /// <summary>
    /// Set by ShowGameOverScreens, cleared by UseSaveMe and ResetGame.
    /// </summary>
    private bool willGameOverScreensShow = false;

    #region GUI variables

    // If this flag true scene logic will not be executed
    private bool isGUIVisible;

    #endregion
}
