/*
 * Drives the popup layer and the wait indicator frame by frame, then checks what the scene would
 * show. The constructor resets FrameLoop and builds a PopupController whose one item, "Error",
 * pairs a full-screen popup prefab with error content, so PopupManager.CreateError can be checked
 * for ErrorContent. Dispose resets FrameLoop again so no frames carry over between tests. Each
 * test calls the popup or event API, advances FrameLoop by a fixed number of frames so show and
 * close transitions can run, and then asserts on counts, flags and whether objects were destroyed.
 * The builders in the Scene objects region wire components to child objects by hand, in the shape
 * a prefab would have.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The popup layer through PopupManager, PopupController, FullScreenPopup and the
/// error content, and the wait indicator through MainController. No prefabs exist here, so each
/// test builds the few objects the scene would hold: a full-screen popup and the error content.
/// </summary>
public class PopupTests : IDisposable
{
    /// <summary>
    /// Kept so tests can read visiblePopupCount. xUnit constructs the class anew for each test, so
    /// every test gets its own controller.
    /// </summary>
    readonly PopupController controller;

    public PopupTests()
    {
        // The loop is reset first and the controller built after, so the controller's setup is not
        // cleared away.
        FrameLoop.Reset();
        controller = BuildPopupController();
    }

    public void Dispose()
    {
        FrameLoop.Reset();
    }

    [Fact]
    public void CreatedPopupIsShownAndSendsItsCloseCallbackOnceClosed()
    {
        // The receiver counts calls to its private OnPopupClosed, which the popup can reach only
        // through the method name passed to SetCloseCallBack.
        PopupCloseReceiver receiver = new GameObject("Receiver").AddComponent<PopupCloseReceiver>();

        Popup popup = PopupManager.CreateError();
        Assert.IsType<ErrorContent>(popup.content);
        // A created popup starts inactive, so nothing appears until Show is called.
        Assert.False(popup.gameObject.activeSelf);

        popup.SetCloseCallBack(receiver.gameObject, "OnPopupClosed");
        popup.Show(true, true);
        // After 60 frames the show transition has run, which is why isInteractive is asserted only
        // now.
        FrameLoop.Run(60);

        Assert.Equal(1, controller.visiblePopupCount);
        Assert.True(popup.isInteractive);
        // The callback must not fire on show, only on close.
        Assert.Equal(0, receiver.closeCount);

        popup.Close(true, true);
        FrameLoop.Run(60);

        Assert.Equal(0, controller.visiblePopupCount);
        Assert.Equal(1, receiver.closeCount);
        // Unity's overloaded == treats a destroyed object as null, so this checks that closing
        // destroyed the popup rather than only hiding it.
        Assert.True(popup == null);
    }

    [Fact]
    public void LayerEventsFireOnFirstPopupShownAndLastPopupClosed()
    {
        int layerVisible = 0, layerInvisible = 0;
        EventManager.SimpleAction onVisible = () => layerVisible++;
        EventManager.SimpleAction onInvisible = () => layerInvisible++;
        EventManager.OnPopupLayerVisible += onVisible;
        EventManager.OnPopupLayerInvisible += onInvisible;
        // The handlers are on static EventManager events, so the finally block removes them to
        // keep them from counting in later tests.
        try
        {
            Popup first = PopupManager.CreateError();
            first.Show(true, true);
            FrameLoop.Run(60);
            Popup second = PopupManager.CreateError();
            second.Show(true, true);
            FrameLoop.Run(60);
            // Showing a second popup over the first must not raise the visible event again, so the
            // count stays at 1.
            Assert.Equal(1, layerVisible);

            second.Close(true, true);
            FrameLoop.Run(60);
            // Closing the top popup while another stays up keeps the layer visible, so the
            // invisible event is not raised.
            Assert.Equal(0, layerInvisible);

            first.Close(true, true);
            FrameLoop.Run(60);
            // Both counters at exactly 1 mean each event fired once over the whole show, show,
            // close, close sequence.
            Assert.Equal(1, layerVisible);
            Assert.Equal(1, layerInvisible);
        }
        finally
        {
            EventManager.OnPopupLayerVisible -= onVisible;
            EventManager.OnPopupLayerInvisible -= onInvisible;
        }
    }

    [Fact]
    public void BackButtonClosesTheTopPopupOnceItIsOnScreen()
    {
        Popup popup = PopupManager.CreateError();
        // No frames run between Show and the first press, so the popup is still mid-transition
        // when it arrives.
        popup.Show(true, true);

        // Still coming in: the back button is not passed on.
        EventManager.PhysicalBackButtonPressed();
        FrameLoop.Run(60);
        Assert.Equal(1, controller.visiblePopupCount);

        // Pressed again once the popup is fully shown, the back button closes and destroys the top
        // popup.
        EventManager.PhysicalBackButtonPressed();
        FrameLoop.Run(60);
        Assert.Equal(0, controller.visiblePopupCount);
        Assert.True(popup == null);
    }

    [Fact]
    public void WaitIndicatorShowsOnScreenLockAndTellsMainControllerOnceHidden()
    {
        // A new persistent folder and then the first scene, after which MainController.Instance is
        // read.
        TestData.NewPersistentFolder();
        Program.BuildFirstScene();
        MainController main = MainController.Instance;
        // The prefab is assigned before the step and before ScreenLock, so it is already set when
        // the lock asks for an indicator.
        main.waitIndicatorPrefab = BuildWaitIndicatorPrefab();
        FrameLoop.Step();

        EventManager.ScreenLock();
        // Found straight after ScreenLock with no frames run, so the copy exists as soon as the
        // lock returns.
        WaitIndicator indicator = (WaitIndicator)UnityEngine.Object.FindObjectOfType(typeof(WaitIndicator));
        Assert.NotNull(indicator);
        FrameLoop.Run(30);
        // After 30 frames the background has faded in to backgroundAlpha, compared to three
        // decimal places.
        Assert.Equal(indicator.backgroundAlpha, indicator.bgRenderer.color.a, 3);

        EventManager.ScreenUnlock();
        FrameLoop.Run(30);

        // Hidden, gone, and MainController has let go of it (OnWaitIndicatorInvisible).
        Assert.True(indicator == null);
        // waitIndicator is private, so it is read by reflection. ReferenceEquals checks for a true
        // null, because Unity's == would also pass for a destroyed object that is still held.
        FieldInfo held = typeof(MainController).GetField("waitIndicator", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(ReferenceEquals(held.GetValue(main), null));
    }

    #region Scene objects

    /// <summary>
    /// Builds an inactive object carrying a WaitIndicator, with its background renderer and spinner
    /// linked to child objects.
    /// </summary>
    static GameObject BuildWaitIndicatorPrefab()
    {
        GameObject prefab = new GameObject("Wait Indicator");
        // Inactive like a prefab asset, so only the copy MainController makes is found on screen.
        prefab.SetActive(false);
        WaitIndicator indicator = prefab.AddComponent<WaitIndicator>();
        indicator.bgRenderer = Child(prefab, "Bg").AddComponent<SpriteRenderer>();
        indicator.spinner = Child(prefab, "Spinner").transform;
        return prefab;
    }

    /// <summary>
    /// Builds the controller with a single item named Error of type FullScreen. Its content holds
    /// title and description labels, an image renderer and an Ok button. The popup object and the
    /// content are both left active and have no parent.
    /// </summary>
    static PopupController BuildPopupController()
    {
        GameObject popupPrefab = new GameObject("Full Screen Popup");
        FullScreenPopup popup = popupPrefab.AddComponent<FullScreenPopup>();
        popup.background = Child(popupPrefab, "Background").AddComponent<SpriteRenderer>();
        popup.contentContainer = Child(popupPrefab, "Content").transform;
        popup.closeButton = Child(popupPrefab, "Close").AddComponent<Button>();

        GameObject content = new GameObject("Error Content");
        ErrorContent error = content.AddComponent<ErrorContent>();
        error.titleLabel = Child(content, "Title").AddComponent<TextMeshPro>();
        error.descLabel = Child(content, "Description").AddComponent<TextMeshPro>();
        error.imageRenderer = Child(content, "Image").AddComponent<SpriteRenderer>();
        error.button = BuildStandardButton(content, "Ok");

        PopupController controller = new GameObject("Popups").AddComponent<PopupController>();
        controller.fullScreenPopupPrefab = popupPrefab;
        controller.items = new[]
        {
            new PopupControllerItem { name = "Error", type = Popup.PopupType.FullScreen, content = content }
        };
        return controller;
    }

    /// <summary>
    /// Adds a StandardButton on a new child of parent, with Bg, Shadow, Glow, Label and Icon
    /// children. The object is switched back on only after every link is assigned.
    /// </summary>
    static StandardButton BuildStandardButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        // Awake reads the linked objects, so it waits until they are set.
        go.SetActive(false);
        StandardButton button = go.AddComponent<StandardButton>();
        button.buttonName = name;
        button.bg = Child(go, "Bg").AddComponent<SpriteRenderer>();
        button.shadow = Child(go, "Shadow").AddComponent<SpriteRenderer>();
        button.glow = Child(go, "Glow").AddComponent<SpriteRenderer>();
        button.label = Child(go, "Label").AddComponent<TextMeshPro>();
        button.icon = Child(go, "Icon");
        button.icon.AddComponent<SpriteRenderer>();
        go.SetActive(true);
        return button;
    }

    /// <summary>
    /// Creates a named GameObject under parent, so each part sits in the hierarchy a scene would
    /// give it.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    #endregion

    [Fact]
    public void ButtonSettersChangeTheirOwnPartsOnly()
    {
        StandardButton button = BuildStandardButton(new GameObject("Popup"), "Ok");

        // Center and then Left: the second call must overwrite the first, leaving the label pivot
        // at the left edge and the vertical middle, (0, 0.5).
        button.SetTextAlignment(StandardButton.TextAlignment.Center);
        button.SetTextAlignment(StandardButton.TextAlignment.Left);
        Assert.Equal(new Vector2(0f, 0.5f), button.label.rectTransform.pivot);

        // No overlay icon on this button.
        button.SetIconScale(0.5f);
        // Only x and y take the 0.5 scale, and z stays at 1.
        Assert.Equal(new Vector3(0.5f, 0.5f, 1f), button.icon.transform.localScale);

        // The button becomes inactive, yet its colour alpha stays at 1.
        button.SetActive(false, false, false);
        Assert.False(button.isActive);
        Assert.Equal(1f, button.color.a);
    }

    [Fact]
    public void ButtonGlowStopsPulsingOnceTheAttractionEnds()
    {
        GameObject scene = new GameObject("Scene");
        // The scene stays inactive while AssetManager is added and linked, the same order
        // BuildStandardButton uses, so Awake runs only after the setup.
        scene.SetActive(false);
        GameScene.Link(GameScene.Add<AssetManager>(scene, "Assets"));
        scene.SetActive(true);
        StandardButton button = BuildStandardButton(scene, "Play");

        // Two on and off rounds, so the glow must settle the same way after being restarted and
        // not only after its first run.
        for (int i = 0; i < 2; i++)
        {
            button.SetAttractionAnimation(true);
            FrameLoop.Run(30);
            button.SetAttractionAnimation(false);
            FrameLoop.Run(60);
        }

        // Shrunk to half the background's 0.9 and switched off, no pulse moving it any more.
        Assert.False(button.glow.gameObject.activeSelf);
        Assert.Equal(0.45f, button.glow.transform.localScale.x, 3);
    }
}

/// <summary>
/// Receives a popup's close callback by name, as the game's controllers do.
/// </summary>
public class PopupCloseReceiver : MonoBehaviour
{
    /// <summary>
    /// Rises by one for each close callback, and the first test expects exactly 1.
    /// </summary>
    public int closeCount;

    /// <summary>
    /// Private and parameterless. It is called only by name, through the string given to
    /// SetCloseCallBack.
    /// </summary>
    private void OnPopupClosed()
    {
        closeCount++;
    }
}
