using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Play, bonuses, tutorials and scene flow through GameController and
/// the controllers it joins. No scene exists here, so GameScene builds the objects the Game scene
/// would hold and links them as the scene's serialized fields would.
/// </summary>
public class GameplayTests : IDisposable
{
    // A 2 x 2 square formation (id, category, objects on it); StarOnShape puts a standard star in its middle.
    const string SquareLevel = "<lvl><id>{0}</id><dif>{1}</dif><rw>1</rw><nb/><h>2</h><shps><shp><pos>0,0</pos>{2}" +
                               "<shp><ps>-1,-1,0,1,-1,0,1,1,0,-1,1,0</ps></shp></shp></shps></lvl>";
    const string StarOnShape = "<strs><str><p>0,0</p><t>1</t><at>2</at><a1>90</a1></str></strs>";

    public GameplayTests()
    {
        FrameLoop.Reset();
    }

    public void Dispose()
    {
        FrameLoop.Reset();
    }

    [Fact]
    public void SlashAcrossAShapeAddsScoreRaisesShapeSlicedAndDrawsTheSlashRay()
    {
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0, ""));
        float sliced = 0;
        EventManager.ShapeSliceAction onSliced = (shape, percentage) => sliced = percentage;
        EventManager.OnShapeSliced += onSliced;
        try
        {
            BoundaryShape shape = GameScene.RunUntilShapeAt(game, 1f);
            GameScene.Swipe(shape.transform.position + new Vector3(-3, 0.3f, 0), shape.transform.position + new Vector3(3, 0.3f, 0));
        }
        finally
        {
            EventManager.OnShapeSliced -= onSliced;
        }

        Assert.True(sliced > 0);
        Assert.True(game.score > 0);
        // The slice's ray has one of the selected slash's ray colours (red, blue).
        Assert.Contains(game.slashLineCtrl.rootFxContainer.GetComponentsInChildren<SlashRay>(true), ray =>
            ray.rayRenderer.color.g == 0 && ray.rayRenderer.color.r + ray.rayRenderer.color.b == 1);
    }

    [Fact]
    public void StarOnTheCutOffSideGoesWithIt()
    {
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0, StarOnShape.Replace("<p>0,0</p>", "<p>0,0.7</p>")));
        BoundaryShape shape = GameScene.RunUntilShapeAt(game, 1f);

        // Above the middle, so the smaller top piece with the star is cut off.
        Vector3 aim = shape.transform.position + game.formationVelocity * (5f / 60f);
        GameScene.Swipe(aim + new Vector3(-3, 0.3f, 0), aim + new Vector3(3, 0.3f, 0));

        Assert.Empty(shape.stars);
        Assert.Equal(0, game.damageCount);
        Assert.True(shape.areaPercentage < 1f);
    }

    [Fact]
    public void TouchingAStarCostsALifeShownOnTheHudAndTheLastLifeEndsTheGame()
    {
        GameController game = GameScene.Build(2, string.Format(SquareLevel, 1, 0, StarOnShape));
        GameplayDamageHud hud = game.gameHud.damageHud;
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameplayDamageHudIndicator prefab = GameScene.Add<GameplayDamageHudIndicator>(holder, "Damage Indicator");
        GameObject indicator = prefab.gameObject;
        prefab.spriteRendererOff = GameScene.Add<SpriteRenderer>(indicator, "Off");
        prefab.spriteRendererOn = GameScene.Add<SpriteRenderer>(indicator, "On");
        hud.damageIndicatorPrefab = indicator;
        // The indicators the HUD makes once the theme's assets are ready (the art is not here).
        hud.AddIndicator(false);
        hud.AddIndicator(false);
        Transform star = GameScene.RunUntilShapeAt(game, 1f).stars[0].transform;

        GameScene.Swipe(star.position + new Vector3(0, -3, 0), star.position + new Vector3(0, 3, 0));
        Assert.Equal(1, game.damageCount);
        Assert.Equal(GameStatus.Playing, GameScene.Status(game));

        // Past the one second in which a further hit is ignored, and the damage mark's flight to
        // the HUD; the swipe crosses where the star is halfway through it, as the shape moves on
        // meanwhile.
        FrameLoop.Run(70);
        GameplayDamageHudIndicator[] indicators = hud.GetComponentsInChildren<GameplayDamageHudIndicator>(false);
        Assert.False(indicators[0].spriteRendererOff.gameObject.activeSelf);
        Assert.True(indicators[1].spriteRendererOff.gameObject.activeSelf);
        Vector3 aim = star.position + game.formationVelocity * (5f / 60f);
        GameScene.Swipe(aim + new Vector3(-3, 0, 0), aim + new Vector3(3, 0, 0));
        FrameLoop.Run(300);

        Assert.Equal(2, game.damageCount);
        Assert.Equal(GameStatus.GameOver, GameScene.Status(game));
    }

    [Fact]
    public void CoinBonusCaughtAddsACoin()
    {
        GameController game = GameScene.Build(1);
        game.bonusCtrl.minSecToGenerateFallingBonus = game.bonusCtrl.maxSecToGenerateFallingBonus = 0.5f;
        FrameLoop.Run(90);
        Bonus coin = (Bonus)UnityEngine.Object.FindObjectOfType(typeof(Bonus));

        GameScene.Swipe(coin.transform.position, coin.transform.position);
        FrameLoop.Run(180);

        Assert.Equal(1, game.coinCount);
    }

    [Fact]
    public void FormationIsChosenForTheMetersReachedFromLevelsAndDifficulty()
    {
        GameScene.SetData(1, string.Format(SquareLevel, 1, 0, ""), string.Format(SquareLevel, 2, 1, ""));
        FormationController formations = new FormationController(Level.mainLevelKey);

        Assert.Equal(1, formations.GetFormation(50, 50).id);
        Assert.Equal(2, formations.GetFormation(150, 150).id);
        Assert.Equal(1, formations.GetCurrentDifficulty(150));
    }

    [Fact]
    public void CompletedTutorialIsStoredAndNotShownAgain()
    {
        GameScene.SetData(1);
        TutorialManager tutorials = new GameObject("Tutorials").AddComponent<TutorialManager>();

        Assert.True(tutorials.SetTutorial(Tutorial.TUTORIAL_SLASH));
        tutorials.StartTutorial();
        Assert.True(tutorials.IsCorrectSlice(new Vector3(-1, 0, 0), new Vector3(1, 0.2f, 0)));
        EventManager.ShapeSliced(null, 0.5f);
        Assert.False(tutorials.hasActiveTutorial);

        // The profile is read again from disk, as on the next launch.
        TestData.SetDataManagerField("_instance", null);
        TestData.SetDataManagerField("_tutorialsData", GameScene.Tutorials());
        Assert.True(DataManager.Instance.userData.IsTutorialCompleted(Tutorial.TUTORIAL_SLASH));
        Assert.False(tutorials.SetTutorial(Tutorial.TUTORIAL_SLASH));
    }

    [Fact]
    public void GameOpenedFromTheMenuStartsWhenPlayIsTappedAndNotBefore()
    {
        // The first scene's downloads (the game loads its theme through them) and sign-in, and the
        // Menu scene's controller with its Play button.
        GameObject first = new GameObject("Main Controller");
        first.AddComponent<DownloadManager>();
        first.AddComponent<SocialPlatformManager>();
        MainMenuController menu = new GameObject("Menu").AddComponent<MainMenuController>();
        Button play = new GameObject("Play").AddComponent<Button>();
        play.buttonName = "Play";
        int started = 0;
        EventManager.SimpleAction onStart = () => started++;
        EventManager.OnGameStart += onStart;
        try
        {
            FrameLoop.Step();
            GameController game = GameScene.Build(1);
            FrameLoop.Run(120);
            Assert.Equal(0, started);
            Assert.Equal(GameStatus.Initializing, GameScene.Status(game));

            menu.gameObject.SendMessage("On_ButtonUp", play, SendMessageOptions.RequireReceiver);
            FrameLoop.Run(120);
            Assert.Equal(1, started);
            Assert.Equal(GameStatus.Playing, GameScene.Status(game));
        }
        finally
        {
            EventManager.OnGameStart -= onStart;
            // Leaving drops the menu as referer, so the other tests' games start by themselves.
            SceneController.LoadMenu();
        }
    }

    [Fact]
    public void LoadGameRaisesGameWillStartAndReachesTheGameThroughTheLoaderWithItsArguments()
    {
        SceneController.LoadSceneAsync("Game", "Menu", true);
        List<string> events = new List<string>();
        EventManager.SimpleAction onWillStart = () => events.Add("GameWillStart");
        EventManager.SceneAction onScene = name => events.Add(name);
        EventManager.OnGameWillStart += onWillStart;
        EventManager.OnSceneChanged += onScene;
        try
        {
            SceneController.LoadGame();
            // The Loader scene's objects.
            GameObject loader = new GameObject("Loader");
            loader.AddComponent<Animator>();
            loader.AddComponent<LoaderController>().loaderAnimation = loader.AddComponent<LoaderAnimation>();
            FrameLoop.Step();
        }
        finally
        {
            EventManager.OnGameWillStart -= onWillStart;
            EventManager.OnSceneChanged -= onScene;
        }

        Assert.Equal(new[] { "GameWillStart", "Loader", "Game" }, events);
        // LoadGame's arguments (none) replace the menu's: the game starts by itself.
        Assert.Null(SceneController.GetSceneReferer());
    }

    [Fact]
    public void TiltedBalloonIsHitWhereItIsShown()
    {
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0, ""));
        // The puncture animation's parts, which the scene holds.
        BalloonPunctureAnimation puncture = game.balloon.punctureAnimation;
        puncture.sparksContainer = new GameObject("Sparks");
        puncture.pieceParticle.gameObject.AddComponent<ParticleSystem>();
        puncture.gameObject.AddComponent<Animator>();
        FrameLoop.Step();
        // Panned fully to the left, as the game follows the tilt of the device (the tilt itself
        // also pans the background, whose art is not here).
        game.balloon.Pan(1f);

        // The square comes straight down onto the balloon, its flat bottom first.
        for (int frame = 0; frame < 1800 && GameScene.Status(game) < GameStatus.GameOver; frame++)
            FrameLoop.Step();

        Assert.Equal(-GameBackground.MAX_PAN_POSITION, game.balloon.transform.position.x, 3);
        Assert.Equal(game.balloon.transform.position.x, puncture.circles.position.x, 3);
    }

    [Fact]
    public void FlameFromTheMiddleOfAShapeBurnsASlashAtAHighFrameRate()
    {
        // A flamethrower at the middle of the square, its flame on from the start and pointing right.
        GameController game = GameScene.Build(2, string.Format(SquareLevel, 1, 0, "<fts><ft><p>0,0</p><fon>1</fon></ft></fts>"));
        AddAsset<Flamethrower>("Flamethrower").GetComponent<Flamethrower>().flame.gameObject.AddComponent<ParticleSystem>();
        const float frameTime = 1f / 120;
        while (game.boundaryShapes.Count == 0 || game.boundaryShapes[0].transform.position.y > 1f)
            FrameLoop.Step(frameTime);

        // Down across the flame, halfway along it.
        Vector3 aim = game.boundaryShapes[0].transform.position + new Vector3(0.7f, 0, 0);
        for (int i = 0; i <= 20; i++)
        {
            Vector3 screen = GameController.cameraPerspective.WorldToScreenPoint(aim + new Vector3(0, 2 - i * 0.2f, 0));
            Input.SetTouches(new Touch { fingerId = 1, position = screen, phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
            FrameLoop.Step(frameTime);
        }

        Assert.Equal(1, game.damageCount);
    }

    [Fact]
    public void LooseObstacleOnTheEdgeOfAShapeStaysUntilThatEdgeIsCutAway()
    {
        // A square iron obstacle, loose from the board and not turning, across the right edge.
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0,
            "<obs><ob><p>1,0</p><t>1</t><ps>-0.3,-0.3,0.3,-0.3,0.3,0.3,-0.3,0.3</ps><ub/></ob></obs>"));
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject iron = GameScene.Prefab<IronObstacle>(holder);
        iron.AddComponent<ObstacleShape>().meshSettings = new MeshCreatorSettings { upperHeight = 0.1f, baseHeight = 0.2f };
        ((List<AssetManager.ObstacleAsset>)AssetField("obstacles")).Add(new AssetManager.ObstacleAsset { type = Obstacle.ObstacleType.Iron, obj = iron });

        BoundaryShape shape = GameScene.RunUntilShapeAt(game, 1f);
        // Still on the board while it lies across the edge.
        Obstacle obstacle = Assert.Single(shape.obstacles);

        // The right quarter of the square, under the obstacle, is cut off.
        Vector3 aim = shape.transform.position + game.formationVelocity * (5f / 60f) + new Vector3(0.5f, 0, 0);
        GameScene.Swipe(aim + new Vector3(0, 3, 0), aim + new Vector3(0, -3, 0));
        FrameLoop.Run(20);

        Assert.True(shape.areaPercentage < 1f);
        Assert.False(obstacle.enabled);
    }

    // A prefab the game instantiates by name, registered with the scene's assets.
    static GameObject AddAsset<T>(string name) where T : ObjectOnShape
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject prefab = GameScene.Prefab<T>(holder);
        typeof(ObjectOnShape).GetField("_parts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(prefab.GetComponent<T>(), new GameObject[1]);
        ((List<AssetManager.GameObjectAsset>)AssetField("gameObjects")).Add(new AssetManager.GameObjectAsset { name = name, obj = prefab });
        return prefab;
    }

    [Fact]
    public void BonusTouchTutorialSetAgainByAMissRunsOnThePooledBonusThatRanItBefore()
    {
        GameController game = GameScene.Build(1);
        BonusController bonuses = game.bonusCtrl;
        StartWithShapeBonus(game, 0);
        TestData.SetDataManagerField("_tutorialsData", new[] { new TutorialData(TestData.Xml("<tutorial name=\"" + Tutorial.TUTORIAL_BONUS_TOUCH + "\"/>")[0]) });
        bonuses.bonusMissCountForResetTouchTutorial = 1;
        List<Bonus> thrown = new List<Bonus>(), tutorials = new List<Bonus>();
        EventManager.BonusAction onThrown = bonus => thrown.Add(bonus);
        EventManager.TutorialActionAction onAction = action => tutorials.Add(action.bonus);
        EventManager.OnBonusGenerated += onThrown;
        EventManager.OnTutorialActionStart += onAction;
        try
        {
            // The first slice's bonus runs the tutorial and is caught.
            bonuses.ThrowShapeBonus(4, 4, new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0));
            FrameLoop.Step();
            GameScene.Swipe(thrown[0].transform.position, thrown[0].transform.position);
            FrameLoop.Run(30);
            // The next falls below the screen: the miss sets the tutorial again.
            bonuses.ThrowShapeBonus(4, 4, new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0));
            thrown[1].transform.position = new Vector3(0, -20, 0);
            FrameLoop.Step();
            bonuses.ThrowShapeBonus(4, 4, new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0));
            FrameLoop.Run(5);
        }
        finally
        {
            EventManager.OnBonusGenerated -= onThrown;
            EventManager.OnTutorialActionStart -= onAction;
        }

        // One pooled bonus, thrown each time.
        Assert.Equal(new[] { thrown[0], thrown[0], thrown[0] }, thrown);
        Assert.Equal(new[] { thrown[0], thrown[0] }, tutorials);
        Assert.True(thrown[0].gameObject.activeSelf);
    }

    [Fact]
    public void SlicesWithinTheThrowDelayThrowOneShapeBonus()
    {
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0, ""));
        StartWithShapeBonus(game, 20);
        DataManager.Instance.userData.TutorialCompleted(Tutorial.TUTORIAL_BONUS_TOUCH);
        int thrown = 0;
        EventManager.BonusAction onThrown = bonus => thrown += bonus.type == BonusType.Buddha ? 1 : 0;
        EventManager.OnBonusGenerated += onThrown;
        BoundaryShape shape;
        try
        {
            shape = GameScene.RunUntilShapeAt(game, 1f);
            Vector3 aim = shape.transform.position + game.formationVelocity * (5f / 60f);
            GameScene.Swipe(aim + new Vector3(-3, 0.5f, 0), aim + new Vector3(3, 0.5f, 0));
            aim = shape.transform.position + game.formationVelocity * (5f / 60f);
            GameScene.Swipe(aim + new Vector3(-3, -0.5f, 0), aim + new Vector3(3, -0.5f, 0));
            FrameLoop.Run(90);
        }
        finally
        {
            EventManager.OnBonusGenerated -= onThrown;
        }

        Assert.True(shape.areaPercentage < 0.6f);
        Assert.Equal(1, thrown);
    }

    [Fact]
    public void ExpertOnlyCategoryIsPickedByFullExpertWeightForANewPlayer()
    {
        string expert = SquareLevel.Replace("<nb/>", "").Replace("<rw>1</rw>", "<rw>{3}</rw>");
        GameScene.SetData(1, string.Format(expert, 1, 0, "", 0), string.Format(expert, 2, 0, "", 1));
        FormationController formations = new FormationController(Level.mainLevelKey);

        Assert.Equal(2, formations.GetFormation(0, 0).id);
    }

    [Fact]
    public void FormationAboveTheScreenIsBroughtDownToItsTopWhenSlowMotionEnds()
    {
        GameController game = GameScene.Build(1, string.Format(SquareLevel, 1, 0, "").Replace("<pos>0,0</pos>", "<pos>0,6</pos>"));
        AddBuddhaAssets();
        BoundaryShape shape = GameScene.RunUntilShapeAt(game, 100f);
        float top = Device.orthoScreenHeight * 0.5f / Device.contentScale;
        Assert.True(shape.bounds.min.y > top + 1);

        game.powerUpController.UseBuddhaPowerUp();
        FrameLoop.Run(2);

        Assert.InRange(shape.bounds.min.y, top - 0.1f, top);
    }

    // Adds the Buddha's assets to the scene's: its bonus (the model measured by a renderer) and
    // the slow motion's warning.
    static void AddBuddhaAssets()
    {
        GameObject holder = new GameObject("Buddha Prefabs");
        holder.SetActive(false);
        Bonus prefab = GameScene.Prefab<Bonus>(holder).GetComponent<Bonus>();
        prefab.type = BonusType.Buddha;
        prefab.model.gameObject.AddComponent<MeshRenderer>();
        ((List<AssetManager.BonusAsset>)AssetField("bonuses")).Add(new AssetManager.BonusAsset { type = BonusType.Buddha, obj = prefab.gameObject });
        ((List<AssetManager.GameObjectAsset>)AssetField("gameObjects")).Add(
            new AssetManager.GameObjectAsset { name = "Buddha Bonus Warning", obj = GameScene.Prefab<BuddhaFx>(holder) });
    }

    static object AssetField(string name)
    {
        return typeof(AssetManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AssetManager.Instance);
    }

    // Runs the first frame, in which the bonus controller pools a Buddha, with no cooldown at
    // first and the given one after each throw, and no delay before a throw unless a cooldown.
    static void StartWithShapeBonus(GameController game, float cooldown)
    {
        AddBuddhaAssets();
        BonusController bonuses = game.bonusCtrl;
        bonuses.minShapePercentageForShapeBonus = 0;
        bonuses.minSecToGenerateShapeBonus = bonuses.maxSecToGenerateShapeBonus = 0;
        FrameLoop.Step();
        bonuses.minSecToGenerateShapeBonus = bonuses.maxSecToGenerateShapeBonus = cooldown;
        bonuses.bonusGenerateDelay = cooldown > 0 ? 1 : 0;
    }
}

/// <summary>
/// The Game scene's objects: cameras, touch input, assets (a coin and a star prefab) and the
/// GameController with every linked object, each serialized field filled as the scene would.
/// </summary>
static class GameScene
{
    public static void SetData(int damageCountForGameOver, params string[] levels)
    {
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_instance", null);
        LevelData[] levelData = Array.ConvertAll(levels, xml => new LevelData(TestData.Xml(xml)[0].ChildNodes));
        TestData.SetDataManagerField("_levels", new Dictionary<string, LevelData[]> { { Level.mainLevelKey, levelData } });
        TestData.SetDataManagerField("_basicSettings", new BasicGameSettings(TestData.Xml(
            "<damageCountForGameOver>" + damageCountForGameOver + "</damageCountForGameOver>")));
        TestData.SetDataManagerField("_difficultySettings", new DifficultySettings(TestData.Xml(
            "<difficultyMeters><meter level=\"1\" meters=\"100\"/></difficultyMeters><formationOrders>" +
            "<order difficulty=\"0\"><formation cId=\"0\" min=\"1\" max=\"2\"/></order>" +
            "<order difficulty=\"1\"><formation cId=\"1\" min=\"1\" max=\"2\"/></order></formationOrders>")));
        TestData.SetDataManagerField("_saveMeSettings", new SaveMeSettings(TestData.Xml("<enabled>0</enabled>")));
        TestData.SetDataManagerField("_powerUpSettings", new PowerUpSettings(TestData.Xml("<maxShieldCount>3</maxShieldCount>")));
        TestData.SetDataManagerField("_tutorialsData", Tutorials());
    }

    public static TutorialData[] Tutorials()
    {
        return new[] { new TutorialData(TestData.Xml("<tutorial name=\"" + Tutorial.TUTORIAL_SLASH + "\"/>")[0]) };
    }

    // The default theme's settings, every asset named, as the game settings give them.
    public static void SetThemes()
    {
        ThemeManager.Instance.SetSettings(TestData.Xml(
            "<theme id=\"theme_default\"><name>Default</name><assets>" + string.Concat(Array.ConvertAll(new[] { "shapeTexture", "gameBg",
            "gameBalloonSprite", "gameBalloonFullSprite", "gameBalloonBgSprite", "gameScoreBgSprite", "gameCoinBgSprite", "gameCoinIconSprite",
            "gameDamageIconOnSprite", "gameDamageIconOffSprite" }, name => "<" + name + ">Themes/" + name + "</" + name + ">")) +
            "</assets><shape><mesh><upperHeight>0.1</upperHeight><upperInset>0.05</upperInset><baseHeight>0.2</baseHeight></mesh></shape></theme>"));
    }

    public static GameController Build(int damageCountForGameOver, params string[] levels)
    {
        SetData(damageCountForGameOver, levels);
        QualityManager.SetQuality("High");
        SetThemes();
        ThemeManager.Instance.SelectTheme("theme_default");
        SlashManager.Instance.SetSettings(TestData.Xml(
            "<slash id=\"slash_default\"><name>Default</name><rayColor><c>255,0,0</c><c>0,0,255</c></rayColor></slash>"));
        SlashManager.Instance.SelectSlash("slash_default");

        Camera main = new GameObject("Main Camera").AddComponent<Camera>();
        main.gameObject.tag = "MainCamera";
        main.orthographic = true;
        main.gameObject.AddComponent<CameraFade>();
        Camera perspective = new GameObject("Perspective Camera").AddComponent<Camera>();
        perspective.gameObject.tag = "PerspectiveCamera";
        perspective.transform.position = new Vector3(0, 0, -9.865f);
        Device.InitDeviceData();

        GameObject scene = new GameObject("Game Scene");
        scene.SetActive(false);

        Link(Add<AudioSource>(scene, "Music").gameObject.AddComponent<MusicManager>(), new Dictionary<Type, Component>(), 4);
        Add<EasyTouch>(scene, "EasyTouch").touchCameras.Add(new ECamera(perspective, false));
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        AssetManager assets = Add<AssetManager>(scene, "Assets");
        Link(assets, new Dictionary<Type, Component>(), 4);
        GameObject coin = Prefab<Bonus>(prefabs);
        coin.GetComponent<Bonus>().type = BonusType.Coin;
        Set(assets, "bonuses", new List<AssetManager.BonusAsset> { new AssetManager.BonusAsset { type = BonusType.Coin, obj = coin } });
        Set(assets, "gameObjects", new List<AssetManager.GameObjectAsset> {
            new AssetManager.GameObjectAsset { name = "Damage Animation", obj = Prefab<DamageAnimation>(prefabs) },
            new AssetManager.GameObjectAsset { name = "Star Hit Anim", obj = Prefab<StartHitAnimation>(prefabs) },
            new AssetManager.GameObjectAsset { name = "Bonus Reminder Hand", obj = Prefab<Animator>(prefabs) },
            new AssetManager.GameObjectAsset { name = "Bonus Select Animation", obj = Prefab<Transform>(prefabs) },
            new AssetManager.GameObjectAsset { name = "Balloon Appear Animation", obj = Prefab<BalloonAppearAnimation>(prefabs) },
            new AssetManager.GameObjectAsset { name = "FPS Checker", obj = Prefab<AverageFPSChecker>(prefabs) } });
        GameObject star = Prefab<StandardStar>(prefabs);
        GameObject model = new GameObject("model");
        model.transform.parent = star.transform;
        Mesh mesh = new Mesh { vertices = new[] { new Vector3(-0.3f, -0.3f, -0.1f), new Vector3(0.3f, 0.3f, 0.1f) } };
        mesh.RecalculateBounds();
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>();
        Set(star.GetComponent<StandardStar>(), "_parts", new GameObject[1]);
        Set(assets, "stars", new List<AssetManager.StarAsset> { new AssetManager.StarAsset { type = Star.StarType.Standard, obj = star } });

        GameController game = Add<GameController>(scene, "Game");
        Link(game, new Dictionary<Type, Component> { { typeof(GameController), game } }, 0);
        game.slashLineCtrl.normalSlashPrefab = Prefab<SlashRay>(prefabs);
        game.gameHud.topDegrade.gameObject.AddComponent<SpriteRenderer>();
        // The scene's assets hold no materials here, so a removed piece keeps its own.
        game.reduceAlphaForRemovingPiece = false;
        scene.SetActive(true);
        return game;
    }

    // The GameController's status, which the scene shows only through its screens.
    public static GameStatus Status(GameController game)
    {
        return (GameStatus)typeof(GameController).GetField("_status", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
    }

    // Runs frames until the first formation's shape has come down to the given height.
    public static BoundaryShape RunUntilShapeAt(GameController game, float y)
    {
        for (int frame = 0; frame < 1200; frame++)
        {
            FrameLoop.Step();
            if (game.boundaryShapes.Count > 0 && game.boundaryShapes[0].transform.position.y <= y)
                return game.boundaryShapes[0];
        }
        throw new InvalidOperationException("No shape came down");
    }

    // A finger down at one world point, moved in ten frames to the other and lifted.
    public static void Swipe(Vector3 from, Vector3 to)
    {
        for (int i = 0; i <= 10; i++)
        {
            Vector3 screen = GameController.cameraPerspective.WorldToScreenPoint(Vector3.Lerp(from, to, i / 10f));
            Input.SetTouches(new Touch { fingerId = 1, position = screen, phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
            FrameLoop.Step();
        }
        Input.SetTouches();
        FrameLoop.Step();
    }

    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    // An object to instantiate from, kept under an inactive holder so it never runs itself, its
    // fields linked as a prefab's would be; a body and a box to be touched and moved, as a bonus has.
    public static GameObject Prefab<T>(GameObject holder) where T : Component
    {
        GameObject prefab = new GameObject(typeof(T).Name);
        prefab.transform.parent = holder.transform;
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<BoxCollider>();
        Link(prefab.GetComponent<T>() ?? prefab.AddComponent<T>(), new Dictionary<Type, Component>(), 2);
        return prefab;
    }

    static void Set(object target, string field, object value)
    {
        FieldInfo info = target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(ObjectOnShape).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
        info.SetValue(target, value);
    }

    public static T Link<T>(T owner) where T : Component
    {
        Link(owner, new Dictionary<Type, Component>(), 2);
        return owner;
    }

    // Fills each empty serialized field of a component type with a child holding that component
    // (one of a type per scene), and links that child's fields in turn.
    static void Link(Component owner, Dictionary<Type, Component> made, int depth)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            bool serialized = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), true);
            if (serialized && field.GetValue(owner) == null && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
                field.SetValue(owner, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
            if (!serialized || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || (field.GetValue(owner) as UnityEngine.Object) != null)
                continue;

            Component value;
            if (!made.TryGetValue(type, out value))
            {
                GameObject child = new GameObject(field.Name);
                child.transform.parent = owner.transform;
                value = type == typeof(Transform) ? child.transform : (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(child, null);
                if (type != typeof(Transform))
                    made[type] = value;
                if (depth < 4)
                    Link(value, made, depth + 1);
            }
            field.SetValue(owner, value);
        }
    }
}
