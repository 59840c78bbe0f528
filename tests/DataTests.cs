/*
 * Checks the game's data layer against a fresh persistent folder per test: the player profile's
 * save and reload, the save-failure event, encrypted file loading, settings and level XML parsing
 * and writing, theme and slash selection, and XP levelling. DataManager, ThemeManager,
 * SlashManager and PlayerXpManager keep state across tests, so each test first calls
 * TestData.NewPersistentFolder and then clears the cached instance or injects fields through
 * TestData. Doing it in that order makes the next DataManager.Instance read the new, empty folder.
 * Event handlers and the thread culture are always restored in finally blocks, so one test's hooks
 * cannot reach another.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// Profile, game data and settings, themes and slashes, XP. The managers are process-wide
/// singletons, so these tests run one at a time.
/// </summary>
[Collection("Game singletons")]
public class DataTests
{
    [Fact]
    public void NewProfileIsWrittenAndReadBackWithCoinsGoodsAndBestScore()
    {
        // Each test gets its own folder, so a profile written by an earlier test cannot be read
        // here.
        string folder = TestData.NewPersistentFolder();

        // Building the guest profile writes its file at once, which the next line checks by its
        // fixed name.
        UserData profile = new UserData(UserData.guestPlayerName, null);
        Assert.True(File.Exists(Path.Combine(folder, "UserData_guest")));

        profile.SetHardCoin(150);
        profile.SetVGood("theme_ice", 2, true);
        profile.SetPlayerBestScore(4321);

        // A second UserData with the same name reads the file back, which proves the three setters
        // reached disk.
        UserData loaded = new UserData(UserData.guestPlayerName, null);
        Assert.Equal(150, loaded.hardCoin);
        Assert.Equal(2, loaded.GetVGoodCount("theme_ice"));
        Assert.Equal(4321, loaded.playerBestScore);
    }

    [Fact]
    public void ProfileThatCannotBeWrittenRaisesSaveFailed()
    {
        string folder = TestData.NewPersistentFolder();
        // A folder where the profile file should go makes the write fail.
        Directory.CreateDirectory(Path.Combine(folder, "UserData_guest"));

        int failures = 0;
        // The handler only counts, so the assertion holds however many times the save is retried.
        EventManager.SimpleAction onFailed = () => failures++;
        EventManager.OnUserDataSaveFailed += onFailed;
        try
        {
            new UserData(UserData.guestPlayerName, null);
        }
        finally
        {
            // Unsubscribing in finally keeps this static event from counting saves in later tests,
            // even if the constructor throws.
            EventManager.OnUserDataSaveFailed -= onFailed;
        }

        Assert.True(failures > 0);
    }

    [Fact]
    public void DataManagerWithTheShippedKeyLogsCorruptedDataAndKeepsNoLevels()
    {
        TestData.NewPersistentFolder();
        // Clearing the singleton makes the next Instance call build a DataManager that loads from
        // the new folder.
        TestData.SetDataManagerField("_instance", null);

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured because the corruption messages are only logged. The original
        // writer is put back in finally so later tests keep their output.
        Console.SetOut(log);
        DataManager dataManager;
        try
        {
            dataManager = DataManager.Instance;
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("File Corrupted: LevelData", log.ToString());
        Assert.Contains("File Corrupted: GameSettings", log.ToString());
        // With no usable settings loaded, basicSettings stays null rather than taking defaults.
        Assert.Null(dataManager.basicSettings);
        // No level set was ever stored, so the lookup itself fails, as its comment says.
        Assert.Throws<NullReferenceException>(() => dataManager.GetLevels(Level.mainLevelKey));
    }

    [Fact]
    public void EncryptedFileIsReadWithTheKeyGivenAndNotWithAnother()
    {
        string folder = TestData.NewPersistentFolder();
        // Two unrelated keys. ToXmlString(false) exports only the public half used to encrypt, and
        // ToXmlString(true) also exports the private half needed to decrypt.
        RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
        RSACryptoServiceProvider otherKey = new RSACryptoServiceProvider(1024);

        Directory.CreateDirectory(Path.Combine(folder, "Data"));
        File.WriteAllBytes(Path.Combine(folder, "Data", "Test"), Crypto.Encrypt("<gameSettings />", key.ToXmlString(false)));

        // The path is relative to the persistent folder, matching the file written under Data.
        Assert.Equal("<gameSettings />", Ixtefen.FileUtils.LoadEncryptedFile("Data/Test", key.ToXmlString(true)));
        // A wrong key and a missing file both give null rather than an exception.
        Assert.Null(Ixtefen.FileUtils.LoadEncryptedFile("Data/Test", otherKey.ToXmlString(true)));
        Assert.Null(Ixtefen.FileUtils.LoadEncryptedFile("Data/Missing", key.ToXmlString(true)));
    }

    [Fact]
    public void SettingsSectionsParse()
    {
        DifficultySettings difficulty = new DifficultySettings(TestData.Xml(
            "<settings><minMetersForNewbie>20</minMetersForNewbie><maxMetersForWave>90</maxMetersForWave></settings>" +
            "<difficultyMeters><meter level=\"1\" meters=\"100\"/><meter level=\"2\" meters=\"250\"/></difficultyMeters>" +
            "<formationOrders><order difficulty=\"1\"><formation cId=\"0\" min=\"1\" max=\"3\"/>" +
            "<formation cId=\"2\" min=\"0\" max=\"2\"/></order></formationOrders>"));
        Assert.Equal(20f, difficulty.minMetersForNewbie);
        // maxMetersForNewbie is absent from the XML, so 500 is the value the class falls back on.
        Assert.Equal(500f, difficulty.maxMetersForNewbie);
        Assert.Equal(90f, difficulty.maxMetersForWave);
        // Index 1 is the second meter element, the one with 250 meters.
        Assert.Equal(250f, difficulty.difficultyMeters[1].meters);
        Assert.Equal(1, difficulty.formationOrders[0].difficulty);
        Assert.Equal(2, difficulty.formationOrders[0].formationCounts[1].cId);
        Assert.Equal(3, difficulty.formationOrders[0].formationCounts[0].maxCount);

        PowerUpSettings powerUps = new PowerUpSettings(TestData.Xml("<buddhaDuration>6</buddhaDuration><maxShieldCount>3</maxShieldCount>"));
        Assert.Equal(6f, powerUps.buddhaDuration);
        Assert.Equal(3, powerUps.maxShieldCount);

        XmlNodeList tutorials = TestData.Xml("<tutorial name=\"slash\"/><!-- no tutorial -->");
        Assert.Equal("slash", new TutorialData(tutorials[0]).name);
        // A comment node has no name attribute, so the name comes back null instead of throwing.
        Assert.Null(new TutorialData(tutorials[1]).name);

        CoinPackSettingsData pack = new CoinPackSettingsData(TestData.Xml(
            "<pack id=\"coins_small\"><name>Small</name><coinAmount>500</coinAmount><badgeColor>255,0,0</badgeColor></pack>")[0]);
        Assert.Equal("coins_small", pack.id);
        Assert.Equal(500, pack.coinAmout);
        // The three 0..255 components are scaled to 0..1, so 255,0,0 equals Color.red.
        Assert.Equal(Color.red, pack.badgeColor);

        ThemeSettingsData theme = new ThemeSettingsData(TestData.Xml(
            "<theme id=\"t\"><shape><mesh><upperHeight>4</upperHeight><upperInset>3</upperInset></mesh></shape></theme>")[0]);
        Assert.Equal(4f, theme.meshSettings.upperHeight);
        Assert.Equal(3f, theme.meshSettings.upperInset);
        // baseHeight is not in the mesh settings, so it stays at 0.
        Assert.Equal(0f, theme.meshSettings.baseHeight);
    }

    [Fact]
    public void LevelObjectsParseAndWriteBack()
    {
        string xml =
            "<lvl><id>7</id><dif>2</dif><shps><shp><pos>1,2</pos>" +
            "<strs><str><p>1,1</p><t>9</t><at>1</at><a1>90</a1><a2>45</a2><ch>1</ch>" +
            "<path><ps>0,0,1,0,1,1</ps><pop>0.5</pop><rd /><spl /></path></str></strs>" +
            "<obs><ob><p>0,1</p><t>3</t><ps>-1,0,1,0,0,1</ps><rt>1</rt><as><m>2</m><i>2</i><on>1</on></as></ob></obs>" +
            "<wnds><wnd><p>1,1</p><l>2</l><bc>3</bc></wnd></wnds>" +
            "<shp><ps>0,0,0,2,0,1,2,2,0,0,2,0</ps><ie><as><m>1</m><d>4</d></as></ie></shp>" +
            "</shp></shps><drgs><drg><p>0,3</p></drg></drgs></lvl>";

        LevelData level = ParseLevel(xml);
        // Writing the parsed level and parsing it again must give the same values, so the loop
        // asserts on both copies.
        LevelData written = ParseLevel(level.GetXMLString(false));

        foreach (LevelData data in new[] { level, written })
        {
            LevelShapeData shape = data.shapes[0];

            LevelStarData star = shape.stars[0];
            // The star's local 1,1 plus the shape's 1,2 gives 2,3.
            Assert.Equal(new Vector2(2, 3), star.position);
            Assert.Equal(Star.StarType.Saw, star.type);
            Assert.Equal(Star.StarAngleType.Range, star.angleType);
            Assert.Equal(90f, star.angle);
            Assert.Equal(45f, star.angleStart);
            Assert.True(star.changing);
            // The path point 1,0 plus the shape's 1,2 gives 2,2,0.
            Assert.Equal(new Vector3(2, 2, 0), star.pathData.points[1]);
            Assert.Equal(0.5f, star.pathData.positionOnPath);
            Assert.True(star.pathData.reverseDir && star.pathData.spline);

            LevelObstacleData obstacle = shape.obstacles[0];
            Assert.Equal(Obstacle.ObstacleType.Wood, obstacle.type);
            // Unlike the star's path, the obstacle's points stay as written, relative to the
            // obstacle.
            Assert.Equal(new Vector3(1, 0, 0), obstacle.points[1]);
            Assert.Equal(MoveableRotateType.CW, obstacle.rotateType);
            Assert.Equal(LevelObjectActionSettings.ActionMode.Fire, obstacle.actionSettings.actionMode);
            Assert.Equal(2f, obstacle.actionSettings.modeInterval);
            Assert.True(obstacle.actionSettings.isModeOn);

            Assert.Equal(2f, shape.windBlades[0].length);
            Assert.Equal(3, shape.windBlades[0].bladeCount);

            Assert.Equal(1, shape.boundaryShape.ironEdgeCount);
            Assert.Equal(LevelObjectActionSettings.ActionMode.Invisible, shape.boundaryShape.ironEdgeSettings[0].actionMode);
            Assert.Equal(4f, shape.boundaryShape.ironEdgeSettings[0].modeDelay);

            // The XML gives the dragon no name, so "Dragon 1" is the name the parser assigns.
            Assert.Equal("Dragon 1", data.dragons[0].name);
            Assert.Equal(new Vector2(0, 3), data.dragons[0].position);
        }
    }

    [Fact]
    public void LevelWrittenForTheEditorReadsBackTheSameOnADeviceWithADecimalComma()
    {
        string xml =
            "<lvl><n>Rocks &amp; Rings</n><id>3</id><h>11.5</h><shps><shp><pos>1.5,2</pos><rs>0.5</rs>" +
            "<strs><str><p>0.5,0</p><t>9</t><at>1</at><a1>90.5</a1><a2>45</a2><path><ps>0,0,1.5,0</ps><pop>0.25</pop></path></str></strs>" +
            "<shp><ps>0,0,0,2.5,0,0,2,2.5,0</ps></shp></shp></shps>" +
            "<fts><ft><p>0.5,1</p><s>1.25</s><a>-30.5</a></ft></fts></lvl>";

        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // German culture uses a comma as its decimal separator. If reading or writing used the
        // current culture, 11.5 would not survive the round trip.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            LevelData level = ParseLevel(xml);
            // true asks for the editor's form of the XML, which must still read back under the
            // comma culture.
            LevelData written = ParseLevel(level.GetXMLString(true));

            foreach (LevelData data in new[] { level, written })
            {
                // The escaped &amp; in the name is decoded on reading and escaped again on
                // writing.
                Assert.Equal("Rocks & Rings", data.name);
                Assert.Equal(11.5f, data.height);
                LevelShapeData shape = data.shapes[0];
                Assert.Equal(new Vector2(1.5f, 2), shape.position);
                Assert.Equal(0.5f, shape.rotationSpeed);
                // Boundary points are x,y,z triples: 2.5,0 plus the shape's 1.5,2 gives 4,2, and
                // 2,2.5 gives 3.5,4.5.
                Assert.Equal(new Vector2(4, 2), shape.boundaryShape.points[1].point);
                Assert.Equal(new Vector2(3.5f, 4.5f), shape.boundaryShape.points[2].point);
                Assert.Equal(new Vector2(2, 2), shape.stars[0].position);
                Assert.Equal(90.5f, shape.stars[0].angle);
                Assert.Equal(new Vector3(3, 2, 0), shape.stars[0].pathData.points[1]);
                Assert.Equal(0.25f, shape.stars[0].pathData.positionOnPath);
                LevelFlamethrowerData flamethrower = data.flamethrowers[0];
                Assert.Equal(new Vector2(0.5f, 1), flamethrower.position);
                Assert.Equal(1.25f, flamethrower.size);
                Assert.Equal(-30.5f, flamethrower.angle);
            }
        }
        finally
        {
            // Culture is per thread and test threads are reused, so it is always restored.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    // Objects on a shape are stored relative to it; moving them by the shape's position makes
    // them absolute again, as the writer expects.
    private static LevelData ParseLevel(string xml)
    {
        // The root lvl element's children are passed, not the element itself.
        LevelData level = new LevelData(TestData.Xml(xml)[0].ChildNodes);
        foreach (LevelShapeData shape in level.shapes)
        {
            // The shape is moved by its own position, so its objects end up at absolute
            // coordinates.
            shape.UpdatePositionsByPosition(shape.position);
        }
        return level;
    }

    [Fact]
    public void ThemeAndSlashAreSelectedFromTheSettingsGiven()
    {
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_instance", null);
        // A new profile starts on the default theme and the default slash.
        Assert.Equal(ThemeManager.DEFAULT_THEME_ID, DataManager.Instance.userData.selectedThemeId);
        Assert.Equal(SlashManager.DEFAULT_SLASH_ID, DataManager.Instance.userData.selectedSlashId);
        ThemeManager themes = ThemeManager.Instance;
        themes.SetSettings(TestData.Xml(
            "<theme id=\"theme_default\"><name>Default</name></theme><theme id=\"theme_ice\"><name>Ice</name></theme>"));

        // Selecting a theme also stores its id in the profile, as the next assertions check.
        Assert.True(themes.SelectTheme("theme_ice"));
        Assert.Equal("Ice", themes.currentThemeData.name);
        Assert.Equal("theme_ice", DataManager.Instance.userData.selectedThemeId);

        // An unknown theme falls back to the default one and says it failed.
        Assert.False(themes.SelectTheme("theme_missing"));
        Assert.Equal(ThemeManager.DEFAULT_THEME_ID, themes.currentThemeId);

        SlashManager slashes = SlashManager.Instance;
        slashes.SetSettings(TestData.Xml(
            "<slash id=\"slash_default\"><name>Default</name></slash><slash id=\"slash_fire\"><name>Fire</name></slash>"));

        Assert.True(slashes.SelectSlash("slash_fire"));
        Assert.Equal("Fire", slashes.currentSlashData.name);
        Assert.Equal("slash_fire", DataManager.Instance.userData.selectedSlashId);
    }

    [Fact]
    public void RandomThemeIsDrawnFromTheOwnedThemesOnly()
    {
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_instance", null);
        ThemeManager themes = ThemeManager.Instance;
        themes.SetSettings(TestData.Xml("<theme id=\"theme_default\"><name>Default</name></theme>" +
            "<theme id=\"theme_ice\"><name>Ice</name></theme><theme id=\"theme_lava\"><name>Lava</name></theme>"));
        // Lava is now owned, but Ice is not.
        DataManager.Instance.userData.SetVGood("theme_lava", 1, false);

        // Thirty random draws make a wrong pick of the unowned Ice theme very likely to show up at
        // least once.
        for (int i = 0; i < 30; i++)
        {
            Assert.True(themes.SelectTheme(ThemeManager.RandomThemeId));
            Assert.NotEqual("Ice", themes.currentThemeData.name);
        }
    }

    [Fact]
    public void XpFromScoreRaisesTheLevelAtTheThresholdsGiven()
    {
        TestData.NewPersistentFolder();
        // A multiplier of 1 makes xp equal to score, so level 2 needs 100 xp and level 3 needs
        // 200.
        TestData.SetDataManagerField("_playerXpSettings", new PlayerXpSettings(TestData.Xml(
            "<settings><scoreMultiplierForXp>1</scoreMultiplierForXp></settings>" +
            "<playerLevels><level num=\"2\"><xp>100</xp><reward>10</reward></level>" +
            "<level num=\"3\"><xp>200</xp><reward>20</reward></level></playerLevels>")));
        UserData user = DataManager.Instance.userData;
        // The profile is zeroed so the manager starts from a known level, xp and unlock total.
        user.SetPlayerLevel(0, false);
        user.SetPlayerXp(0, false);
        user.SetTotalXpToUnlockCurrentPlayerLevel(0, false);
        // The cached manager is dropped so the new one reads the zeroed profile.
        TestData.ResetSingleton(typeof(PlayerXpManager));

        PlayerXpManager xp = PlayerXpManager.Instance;
        // A stored level of 0 is reported as level 1.
        Assert.Equal(1, xp.playerLevel);

        xp.PlayerGetScore(99, false);
        // 99 xp is one short of level 2's 100.
        Assert.Equal(1, xp.playerLevel);

        xp.PlayerGetScore(51, false);
        // 99 + 51 = 150 reaches the 100 threshold.
        Assert.Equal(2, xp.playerLevel);

        // 300 xp into level 2 passes its 200 and stops at 3, the last level given.
        xp.PlayerGetScore(250, false);
        Assert.Equal(3, xp.playerLevel);
        // Reward returns the reward value given for that level in the settings.
        Assert.Equal(20, xp.Reward(3));
    }
}
