/*
 * Keeps a single MainController alive across scene loads and sets up the app at startup: frame
 * rate, input, device data, quality, the saved theme and slash, analytics, haptics and the HOTween
 * tween system. Only the first instance runs Init; later copies are destroyed. Start then calls
 * DataManager, so Init must already have set dataManager. Afterwards the controller reacts to
 * global events: it shows or defers a failed-save popup, shows and hides a wait indicator it
 * creates when first needed, records purchases, and turns the Escape key into throttled
 * back-button events.
 */
using UnityEngine;
using Holoville.HOTween;

public class MainController : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Set by the first instance to run Awake and never replaced by a later one.
    /// </summary>
    private static MainController _instance;

    private DataManager dataManager;
    private WaitIndicator waitIndicator;

    /// <summary>
    /// True while a save-failed popup is waiting for the Menu or Game scene; OnSceneChanged checks
    /// it.
    /// </summary>
    private bool showUserDataFailedPopup;
    /// <summary>
    /// Keeps a second save-failed popup from opening until the popup's close callback clears it.
    /// </summary>
    private bool isUserDataFailedPopupOpen;

    /// <summary>
    /// Measured in Time.unscaledTime, so the back-button throttle still works while timeScale is 0.
    /// </summary>
    private float lastBackButtonTime;

    [Header("Prefabs")]
    public GameObject waitIndicatorPrefab;

    #endregion

    #region Properties

    public static MainController Instance
    {
        get
        {
            return _instance;
        }
    }

    #endregion

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;

            // Survives scene loads, so the event subscriptions made in OnEnable stay in place for
            // the whole session.
            DontDestroyOnLoad(transform.gameObject);

            Init();
        }
        else
        {
            // A later copy, for example from reloading the scene that holds the original, removes
            // itself so only one controller handles events.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        dataManager.InitFirstFrameSettings();
    }

    private void Init()
    {
        // Prepare the game for first usage
        Application.targetFrameRate = 60;
        SetScreenResolution();
        // With multitouch off, Unity reports only one touch at a time to the input code.
        Input.multiTouchEnabled = false;

        // Device Initialize (Like Resolution and Platform data)
        Device.InitDeviceData();
        QualityManager.Init();

        dataManager = DataManager.Instance;

        // The default theme and slash must be selected and their main assets should be loaded 
        ThemeManager.Instance.SelectTheme(dataManager.userData.selectedThemeId, false);
        ThemeManager.Instance.currentThemeData.LoadGameAssets(false, true);
        SlashManager.Instance.SelectSlash(dataManager.userData.selectedSlashId, false);
        SlashManager.Instance.currentSlashData.LoadGameAssets();

        // Initialize Services and Helper Tools
        AnalyticsManager.Init();
        HapticFeedback.Init();

        // Initialize Tween System
        HOTween.Init(false, false, true);
        HOTween.EnableOverwriteManager(false);
        // Tweens run on unscaled time, so they keep moving while Time.timeScale is 0, for example
        // during a pause.
        HOTween.defUpdateType = UpdateType.TimeScaleIndependentUpdate;
    }

    /// <summary>
    /// Local notifications are scheduled when the app goes to the background and cleared when it
    /// returns.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        NotificationManager notifManager = NotificationManager.Instance;

        // Wait for NotificationManager to be created.
        // CreateServices executed at Awake so it can be null.
        if (notifManager != null)
        {
            if (pauseStatus)
            {
                notifManager.AddLocalNotifications();
            }
            else
            {
                notifManager.ClearLocalNotifications();
            }
        }
    }

    private void OnApplicationQuit()
    {
        NotificationManager.Instance.AddLocalNotifications();
    }

    private void Update()
    {
        // GetKey stays true for every frame the key is held. With presses handled at 10.0 s, 10.5
        // s is skipped and 10.8 s fires again, because only gaps over 0.75 s pass.
        if (Input.GetKey(KeyCode.Escape) && Time.unscaledTime - lastBackButtonTime > 0.75f)
        {
            lastBackButtonTime = Time.unscaledTime;
            EventManager.PhysicalBackButtonPressed();
        }
    }

    /// <summary>
    /// Only coin packs are reported to analytics, but didSpendMoney is set for every purchased
    /// product.
    /// </summary>
    private void OnProductPurchased(string productId)
    {
        string itemId = null;
        string itemType = null;

        CoinPackSettingsData coinPackSettings = VGoodManager.Instance.GetCoinPackSettings(productId);
        if (coinPackSettings != null)
        {
            itemType = "CoinPack";
            itemId = coinPackSettings.name;
            AnalyticsManager.GainResource(
                AnalyticsManager.ResourceCurrency.HardCoin,
                coinPackSettings.coinAmout,
                AnalyticsManager.ResourceItemType.IAP,
                itemType
               );
        }

        dataManager.userData.didSpendMoney = true;
    }

    private void ShowUserDataSaveFailPopup()
    {
        Popup popup = PopupManager.CreateUserDataSaveFailed();
        // The callback is found by its method name as a string, so renaming
        // OnUserDataSaveFaildPopupClose would break it silently.
        popup.SetCloseCallBack(gameObject, "OnUserDataSaveFaildPopupClose");
        popup.Show(true, true);

        showUserDataFailedPopup = false;
        isUserDataFailedPopupOpen = true;
        AnalyticsManager.LogError("UserData:NotEnoughSpace");
    }

    private void OnUserDataSaveFailed()
    {
        if (isUserDataFailedPopupOpen)
        {
            return;
        }

        // Outside the Menu and Game scenes the popup is postponed, and OnSceneChanged shows it
        // later.
        if (CurrentSceneConvenientForPopup())
        {
            ShowUserDataSaveFailPopup();
        }
        else
        {
            showUserDataFailedPopup = true;
        }
    }

    private void OnUserDataSaveFaildPopupClose()
    {
        isUserDataFailedPopupOpen = false;
    }

    private void OnScreenLock()
    {
        // Created on first use; OnWaitIndicatorInvisible clears the reference, so the next lock
        // creates a fresh indicator.
        if (waitIndicator == null)
        {
            waitIndicator = Instantiate(waitIndicatorPrefab).GetComponent<WaitIndicator>();
            waitIndicator.transform.localPosition = new Vector3(0f, 0f, -9.5f);
            waitIndicator.Init(gameObject);
        }

        waitIndicator.Show();
    }

    private void OnScreenUnlock()
    {
        if (waitIndicator == null)
        {
            return;
        }

        //It's hides automatically
        waitIndicator.Hide();
    }

    private void OnWaitIndicatorInvisible()
    {
        waitIndicator = null;
    }

    private void OnSceneChanged(string sceneName)
    {
        // The open check stops a second popup if one is still showing when the scene changes.
        if (showUserDataFailedPopup && !isUserDataFailedPopupOpen)
        {
            if (CurrentSceneConvenientForPopup())
            {
                ShowUserDataSaveFailPopup();
            }
        }
    }

    private bool CurrentSceneConvenientForPopup()
    {
        return SceneController.currentSceneName == "Menu" || 
            SceneController.currentSceneName == "Game";
    }

    #region Utilities & Helpers

    private void SetScreenResolution()
    {
    }

    #endregion

    #region Events

    private void OnEnable()
    {
        // OnDisable and OnDestroy both remove these handlers; removing a handler that is not
        // present does nothing, so running both is harmless.
        EventManager.OnSceneChanged += OnSceneChanged;
        EventManager.OnUserDataSaveFailed += OnUserDataSaveFailed;
        IAPManager.OnProductPurchased += OnProductPurchased;
        EventManager.OnScreenLock += OnScreenLock;
        EventManager.OnScreenUnlock += OnScreenUnlock;
    }

    private void OnDisable()
    {
        UnsubscribeEvent();
    }

    private void OnDestroy()
    {
        UnsubscribeEvent();
    }

    private void UnsubscribeEvent()
    {
        EventManager.OnSceneChanged -= OnSceneChanged;
        EventManager.OnUserDataSaveFailed -= OnUserDataSaveFailed;
        IAPManager.OnProductPurchased -= OnProductPurchased;
        EventManager.OnScreenLock -= OnScreenLock;
        EventManager.OnScreenUnlock -= OnScreenUnlock;
    }

    #endregion
}
