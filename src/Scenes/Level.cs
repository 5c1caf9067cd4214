/*
 * Builds a battle level's scene tree in code. Number 2 gives the endless stage, and any other
 * number gives the fixed-wave stage with its boss. Level creates the player, spawner, game rules,
 * map, camera, interface and hints as nested nodes. It then joins them with Godot signal
 * connections, so that timers, buttons, the spawner and the game's build-mode and win/lose signals
 * reach their listeners. Pack and InfinitePack make the wave nodes the spawner holds, Placed puts
 * units on the map, and GroupButton and TipPanel make shared interface pieces. Several properties
 * are relative node paths, so node names and parents set here must stay in step with them.
 */
using Godot;

/// <summary>
/// The level scenes: 1-1 with its waves and a boss, 1-2 with endless waves and the component
/// buildings.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Only number 2 counts as endless; 1, 3 or any other number builds the fixed layout, though
    /// moneyEarn still scales with the number.
    /// </summary>
    private static Node Level(string id, int number)
    {
        bool infinite = number == 2;
        var level = N<Node2D>("Level");

        var creditTimer = N<Timer>("Timer");
        var player = N<Player>("Player", "initialCredit", 200, "creditGainTime", 2f).With(creditTimer);
        // The Timer is Player's child, and its timeout calls AddCredit with 5 bound; Godot appends
        // bound values to the signal's own arguments, and timeout has none.
        creditTimer.Connect("timeout", player, "AddCredit", new Godot.Collections.Array { 5 });
        // winAtLast is true only in the fixed stage; the spawner gets its own Timer child here and
        // its wave nodes just below.
        var spawner = N<EnemySpawner>("EnemySpawner", "winAtLast", !infinite).With(N<Timer>("Timer"));
        if (infinite)
        {
            // The endless spawner holds one InfinitePack whose enemyPack comes from the
            // InfinitePackPrefab path; in the enemies array InfinitePack builds, index 4 is Boss.
            spawner.With(N<InfinitePack>("InfinitePack", "enemyPack", S(InfinitePackPrefab), "bossID", 4, "bossWaveInterval", 5,
                "waitTimes", A(20f, 15f, 10f),
                "waveInfo", A(new Vector2(3, 1), new Vector2(1, 0.5f), new Vector2(0, 0.3f), new Vector2(1, 0.3f), new Vector2(1, 1))));
        }
        else
        {
            // Three fixed packs in this order: waitTime 10 with 3 Scouts, waitTime 10 with 2
            // Raiders, 1 Support and 1 Surround, then waitTime 15 with one Boss and IsBoss set.
            spawner.With(Pack(10, false, "Scout", 3), Pack(10, false, "Raider", 2, "Support", 1, "Surround", 1), Pack(15, true, "Boss", 1));
        }
        var winSound = N<AudioPlayer>("WinSound");
        var loseSound = N<AudioPlayer>("LoseSound");
        // moneyEarn is 20 × number, so 20 for stage 1 and 40 for stage 2; the fixed stage lists
        // 1-2 in unlockLevels, and the endless stage unlocks nothing.
        var game = N<Game>("Game", "id", id, "moneyEarn", 20 * number, "researchScene", ResearchScene, "menu", Map,
            "unlockLevels", infinite ? A<string>() : A("1-2")).With(player, spawner, winSound, loseSound);
        // Won and Lost start the matching sound players, which are Game's own children.
        game.Connect("Won", winSound, "Start");
        game.Connect("Lost", loseSound, "Start");

        var tiles = N<TileMap>("Tiles");
        // Ore comes from one of two sources. The endless stage puts an OreSpawner under the tile
        // map. The fixed stage paints three cells with tile index 1, the same value OreSpawner and
        // OreAdder get as oreID.
        if (infinite)
        {
            tiles.With(N<OreSpawner>("OreSpawner", "enabled", true, "oreID", 1, "width", 10, "octaves", 2, "period", 4f, "percent", 0.2f));
        }
        else
        {
            tiles.SetCell(3, 0, 1);
            tiles.SetCell(3, 1, 1);
            tiles.SetCell(-4, 2, 1);
        }
        // With CellSize 64, the Ore at (-192, -128) is (-3, -2) times 64, and the Base sits at the
        // origin.
        var map = N<HTileMap>("HTileMap", "CellSize", 64f, "circleResolusion", 32).With(tiles.With(N<OreAdder>("OreAdder", "oreID", 1)),
            N<Ore>("Ore", "height", 1, "width", 1, "Position", new Vector2(-192, -128)), Placed("Base", Vector2.Zero));
        if (infinite)
        {
            // Every extra unit is at a multiple of 64; for example, ShieldGen at (-128, 64) is
            // (-2, 1) cells and Booster at (64, -128) is (1, -2).
            map.With(Placed("ShieldGen", new Vector2(-128, 64)), Placed("Hive", new Vector2(128, 64)), Placed("Booster", new Vector2(64, -128)),
                Placed("Interceptor", new Vector2(-128, -64)));
            // This CreditTrigger is added only under the infinite condition, and the goal wiring
            // further down looks it up by name under the same condition; moving one without the
            // other breaks that lookup.
            player.With(N<CreditTrigger>("CreditTrigger", "targetValue", 500));
        }
        else
        {
            // The fixed stage gets a single Outpost at (448, -320), which is (7, -5) times 64.
            map.With(Placed("Outpost", new Vector2(448, -320)));
        }

        // BuildController reaches ShadowParent/Btns through ../Instances/ShadowParent/Btns, so
        // these names and this nesting must not change.
        var instances = N<Instances>("Instances").With(
            N<AssemblePointer>("AssemblePointer").With(N<Sprite>("l"), N<Sprite>("r"), N<Sprite>("u"), N<Sprite>("d"), N<Tween>("Tween")),
            N<Node2D>("DamageTextParent"),
            N<MainCamera>("Cam", "Current", true, "PauseMode", Node.PauseModeEnum.Process, "minZoom", new Vector2(0.5f, 0.5f), "maxZoom", new Vector2(2, 2),
                "LimitLeft", -1600, "LimitTop", -1200, "LimitRight", 1600, "LimitBottom", 1200),
            N<Node2D>("ShadowParent", "PauseMode", Node.PauseModeEnum.Process, "Modulate", new Color(1, 1, 1, 0.6f))
                .With(N<Node2D>("Btns").With(N<SafeButton>("Btn_Yes"), N<SafeButton>("Btn_No"))));

        var background = N<Background>("Background", "PauseMode", Node.PauseModeEnum.Process).With(N<Tween>("Tween"), N<ParallaxLayer>("Stars"));
        // Entering build mode calls DarkOut and leaving it calls Normal; the same two signals
        // toggle the pause and skip buttons below.
        game.Connect("EnteredBuildMode", background, "DarkOut");
        game.Connect("ExitedBuildMode", background, "Normal");

        // _EntryListPaths must match the Scroll/Build and Scroll/Unit children built here; the
        // Build list starts with five entries and the Unit list starts empty.
        var entryMenu = N<EntryMenu>("EntryMenu", "_EntryListPaths", A<NodePath>("Scroll/Build", "Scroll/Unit")).With(N<ScrollContainer>("Scroll").With(
            N<EntryList>("Build", "ID", "Build").With(I(EntryPath("MG")), I(EntryPath("Solar")), I(EntryPath("Laser")), I(EntryPath("Miner")), I(EntryPath("Factory"))),
            N<EntryList>("Unit", "ID", "Unit")));
        // _SelectedID equals the id of the first GroupButton, Build, and every ItemSelected from
        // the group calls UpdateVisibility on the entry menu.
        var group = N<ButtonGroup>("Group", "_SelectedID", "Build").With(GroupButton("Build"), GroupButton("Unit"));
        group.Connect("ItemSelected", entryMenu, "UpdateVisibility");
        var leftPanel = N<LeftPanel>("LeftPanel", "RectSize", new Vector2(300, 400));
        // leftPanel is created on its own line first so it can be the pressed target of
        // Btn_Destory, which is one of its own descendants.
        leftPanel.With(N<MarginContainer>("Content", "RectSize", new Vector2(300, 400)).With(N<VBoxContainer>("V").With(N<Label>("Name"),
            N<Label>("Description"), N<TextureButton>("Btn_Destory").OnPressed(leftPanel, "OnDestoryButtonClicked"), N<Label>("Upgrade"),
            N<ScrollContainer>("Scroll").With(N<VBoxContainer>("Entries")))), N<Tween>("Tween"));

        // The one-shot Timer is the pause panel's child, and its timeout calls Timeout on that
        // panel; the panel starts hidden and keeps processing while paused.
        var pauseTimer = N<Timer>("Timer", "OneShot", true);
        var pausePanel = N<PausePanel>("PausePanel", "Visible", false, "PauseMode", Node.PauseModeEnum.Process).With(N<Tween>("Tween"), pauseTimer);
        pauseTimer.Connect("timeout", pausePanel, "Timeout");
        var pauseButton = N<ControllableButton>("Btn_Pause").OnPressed(pausePanel, "OnPauseBtnClicked");
        var skipButton = N<ControllableButton>("Btn_Skip").OnPressed(spawner, "Skip");
        // Both buttons become unclickable on entering build mode and clickable again on leaving
        // it.
        foreach (var b in new[] { pauseButton, skipButton })
        {
            game.Connect("EnteredBuildMode", b, "Unclickable");
            game.Connect("ExitedBuildMode", b, "Clickable");
        }
        var waveText = N<TextReceiver>("WaveText");
        // StateChanged feeds the wave text, and the three boss signals go to the BossBar, which
        // starts hidden.
        spawner.Connect("StateChanged", waveText, "Message");
        var bossBar = N<BossBar>("BossBar", "Visible", false);
        spawner.Connect("BossSpawned", bossBar, "OnBossSpawned");
        spawner.Connect("BossStateChanged", bossBar, "OnBossStateChanged");
        spawner.Connect("BossDestroyed", bossBar, "OnBossDestroyed");
        // RightPanel starts at x 980 and is 300 wide, so it ends at 1280; it holds the credit
        // counter, which snaps to whole numbers, above the entry menu and its tab group.
        var gameUI = N<GameUI>("GameUI", "PauseMode", Node.PauseModeEnum.Process).With(
            N<ColorRect>("RightPanel", "RectPosition", new Vector2(980, 0), "RectSize", new Vector2(300, 720)).With(N<VBoxContainer>("VBox").With(
                N<HBoxContainer>("Credit").With(N<Counter>("Count", "snapToInt", true)), entryMenu, group)),
            leftPanel, TipPanel(), N<Control>("RightBottomBtns").With(N<SafeButton>("Btn_Yes"), N<SafeButton>("Btn_No")),
            N<BuildModeButton>("Btn_BuildMode", "ToggleMode", true), pauseButton, skipButton, waveText, bossBar);

        // Each hint array holds one line, and the three buttons call handlers on the panel itself.
        var over = N<GameOverPanel>("GameOverPanel", "_VictoryHints", A("区域已被占领"), "_DefeatedHints", A("多建造一些炮塔吧"));
        over.With(N<Label>("Text"), N<Label>("Hint"), N<TextureButton>("Btn_Research").OnPressed(over, "OnResearchBtnClicked"),
            N<TextureButton>("Btn_Restart").OnPressed(over, "OnRestartBtnClicked"), N<TextureButton>("Btn_Menu").OnPressed(over, "OnMenuBtnClicked"),
            N<Tween>("Tween"));

        var warner = N<Warner>("Warner", "warnerPoint", S(WarnerPoint), "warnerArrow", S(WarnerArrow)).With(N<Tween>("Tween"));
        // The warner is driven only by the spawner: NextWaveStarted creates warn nodes and
        // EnemySpawned clears them.
        spawner.Connect("EnemySpawned", warner, "ClearWarnNodes");
        spawner.Connect("NextWaveStarted", warner, "CreateWarnNodes");

        // BuildController must stay a sibling of Instances and GameUI, because its paths
        // ../Instances/ShadowParent/Btns and ../GameUI/RightBottomBtns go up to the level root.
        level.With(N<EnemyManager>("EnemyManager"), game, map, N<InputManager>("InputManager"), instances,
            N<BuildController>("BuildController", "PauseMode", Node.PauseModeEnum.Process, "effect", S(BuildEffect),
                "normalBtnsPath", "../Instances/ShadowParent/Btns", "rightBottomBtnsPath", "../GameUI/RightBottomBtns").With(N<Tween>("Tween")),
            background, gameUI, over, pausePanel, warner);
        if (infinite)
        {
            var goal = N<TextReceiver>("Goal");
            // The Goal text shows CreditTrigger messages, and on CreditReached it receives the
            // bound text as its message; it is added to GameUI after GameUI's other children.
            player.GetNode("CreditTrigger").Connect("MessageSent", goal, "Message");
            player.GetNode("CreditTrigger").Connect("CreditReached", goal, "Message", new Godot.Collections.Array { "目标达成" });
            gameUI.With(goal);
        }
        else
        {
            // The four hint nodes exist only in the fixed stage; ProgressTipper counts key MG up
            // to 1, the same key the Gunner challenge counts to 10.
            level.With(N<NormalTipper>("NormalTipper", "id", "welcome", "tip", "敌人将从四面八方来袭"),
                N<TimeTipper>("TimeTipper", "id", "skip", "tip", "可以点击跳过按钮提前开始下一波", "waitTime", 3f),
                N<CreditTipper>("CreditTipper", "id", "credit", "tip", "资源充足时多建造炮塔", "creditBeyond", 300),
                N<ProgressTipper>("ProgressTipper", "id", "firstMG", "tip", "点击炮塔可以查看信息和升级", "progressKey", "MG", "targetValue", 1));
        }
        // Both stages end with a challenge tipper, a SceneTracer pointing at their own scene path,
        // and the battle music.
        return level.With(N<ChallengeTipper>("ChallengeTipper"), N<SceneTracer>("SceneTracer", "currentScenePath", infinite ? Level2 : Level1),
            N<MusicPlayer>("Music", "Key", "Battle"));
    }

    /// <summary>
    /// A wave of the given enemies and counts, in pairs.
    /// </summary>
    private static EnemyPack Pack(float waitTime, bool boss, params object[] enemies)
    {
        var scenes = new Godot.Collections.Array<PackedScene>();
        var counts = new Godot.Collections.Array<int>();
        // Reads enemies two at a time. For Pack(10, false, "Raider", 2, "Support", 1, "Surround",
        // 1), scenes become the Raider, Support and Surround unit paths and counts become [2, 1,
        // 1]. Items must alternate string and int: an odd length fails on the missing count, and a
        // wrong type fails its cast.
        for (int i = 0; i < enemies.Length; i += 2)
        {
            scenes.Add(S(UnitPath((string)enemies[i])));
            counts.Add((int)enemies[i + 1]);
        }
        // Every fixed pack uses distance 700, and unlike the endless template it sets no
        // summonInterval.
        return N<EnemyPack>("Pack", "IsBoss", boss, "waitTime", waitTime, "distance", 700f, "enemies", scenes, "counts", counts);
    }

    private static Node InfinitePack()
    {
        // The endless template lists all five enemy types with every count at 0, and waitTime 20
        // with summonInterval 0.3.
        return N<EnemyPack>("Pack", "waitTime", 20f, "summonInterval", 0.3f, "distance", 700f,
            "enemies", A(S(UnitPath("Scout")), S(UnitPath("Raider")), S(UnitPath("Support")), S(UnitPath("Surround")), S(UnitPath("Boss"))),
            "counts", A(0, 0, 0, 0, 0));
    }

    /// <summary>
    /// A unit placed in the level, which takes its cells when ready.
    /// </summary>
    private static Node Placed(string unit, Vector2 position) => I(UnitPath(unit)).Values("InitOnReady", true, "Position", position);

    /// <summary>
    /// The node name and _ID are both the id, which is what _SelectedID and the EntryMenu list
    /// names refer to.
    /// </summary>
    private static GroupButton GroupButton(string id) =>
        N<GroupButton>(id, "_ID", id, "_SelectedColor", Colors.Yellow).With(N<Tween>("Tween"));

    private static TipPanel TipPanel()
    {
        var panel = N<TipPanel>("TipPanel", "tipLength", 2f, "RectSize", new Vector2(400, 80)).With(N<HBoxContainer>("H").With(N<Label>("Text")), N<Tween>("Tween"));
        // The flat style adds 8 pixels of top and bottom content margin; this builder is also used
        // by the map scene.
        panel.AddStyleboxOverride("panel", new StyleBoxFlat { ContentMarginTop = 8, ContentMarginBottom = 8 });
        return panel;
    }
}
