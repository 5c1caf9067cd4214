/*
 * Builds the non-battle scenes in code: the planet map with level marks, messages, settings and a
 * research point, the research tree, the challenge list and the unit info screen, plus their small
 * prefabs. As in the level builder, nodes are nested and then joined by signal connections. Many
 * properties are relative paths to siblings or children made in the same method, so renaming a
 * node means updating those paths. Shared progress keys tie the pieces together: message marks
 * wait on keys that the progress adders name, and challenges count keys the battle uses.
 */
using Godot;

/// <summary>
/// The map, research, challenges and unit info screens, and their small prefabs.
/// </summary>
public static partial class Scenes
{
    private static Node MapScene()
    {
        // Same 0.5 to 2 zoom as the battle camera, but a smaller 3000 by 2000 area, and no
        // PauseMode is set.
        var cam = N<MainCamera>("Cam", "Current", true, "minZoom", new Vector2(0.5f, 0.5f), "maxZoom", new Vector2(2, 2),
            "LimitLeft", -1500, "LimitTop", -1000, "LimitRight", 1500, "LimitBottom", 1000);
        // LevelGroup reaches the camera through ../Cam, its sibling under PlanetSystem; the 1-2
        // mark requires unlock and carries a LevelChecker naming 1-1, the level whose Game lists
        // 1-2 in unlockLevels.
        var levels = N<LevelGroup>("Levels", "camPath", "../Cam").With(
            LevelMark("1-1", "第一关", "敌军的先头部队正在逼近", Level1, false, new Vector2(-200, 0)),
            LevelMark("1-2", "无尽防线", "敌军源源不断", Level2, true, new Vector2(200, -100))
                .With(N<LevelChecker>("LevelChecker", "requiredLevelID", "1-1")));

        var infoPanel = N<LevelInfoPanel>("LevelInfoPanel", "RectSize", new Vector2(1280, 300)).With(N<HBoxContainer>("H").With(
            N<VBoxContainer>("Text").With(N<Label>("Title"), N<ScrollContainer>("Scroll").With(N<Label>("Desc"))),
            N<VBoxContainer>("Btns").With(N<Label>("Tip"), N<ChangeSceneButton>("Btn", "delay", 0.5f))), N<Tween>("Tween"));
        // Selecting a level calls OnLevelSelected on the info panel, and deselecting calls its
        // Disappear.
        levels.Connect("LevelSelected", infoPanel, "OnLevelSelected");
        levels.Connect("Deselected", infoPanel, "Disappear");

        // The message panel starts hidden, closes itself through Btn_Close, and is opened by
        // either message mark's MessageSent.
        var messagePanel = N<MessagePanel>("MessagePanel", "Visible", false, "animateSpeed", 0.2f);
        messagePanel.With(N<VBoxContainer>("VBox").With(N<HBoxContainer>("Title").With(N<Label>("Label")), N<ScrollContainer>("Scroll").With(N<Label>("Content"))),
            N<Tween>("Tween"), N<TextureButton>("Btn_Close").OnPressed(messagePanel, "Disappear"));
        // Each mark has its own key: UpdateMsg is the progressKey of the VersionProgressAdder and
        // Msg1-1 that of the ConditionalProgressAdder at the end of this method.
        var updateMessage = MessageMark("UpdateMessage", "新版本", "欢迎来到 V 1.8", "UpdateMsg", new Vector2(0, 200));
        var victoryMessage = MessageMark("VictoryMessage", "捷报", "第一关已经占领，新的区域开放了", "Msg1-1", new Vector2(0, -200));
        foreach (var m in new[] { updateMessage, victoryMessage })
        {
            m.Connect("MessageSent", messagePanel, "Appear");
        }

        // The clearer is a child of the scene root, not of the UI, and Btn_Clear inside the
        // settings reaches it through the pressed connection.
        var clearer = N<DataClearer>("DataClearer");
        var settings = N<SimpleControl>("Settings", "Visible", false);
        // The camera speed slider's bounds are given as doubles, the type of Range.MinValue and
        // MaxValue, so it runs from 50 to 300.
        settings.With(N<VBoxContainer>("VBox").With(
            AudioEntry("Master", AudioType.Master), AudioEntry("Music", AudioType.Music), AudioEntry("Effect", AudioType.Effect),
            N<CamChaseSpeedEntry>("CamSpeed").With(N<HBoxContainer>("HBox").With(N<HSlider>("Slider", "MinValue", 50.0, "MaxValue", 300.0), N<Label>("Value"))),
            CheckEntry<DamageTextSettingEntry>("DamageText"), CheckEntry<BuildButtonPosSettingEntry>("BuildButtonPos"),
            CheckEntry<BuildShadowOffsetSettingEntry>("ShadowOffset"), CheckEntry<UpdateLogSettingEntry>("UpdateLog"),
            N<TextureButton>("Btn_Clear").OnPressed(clearer, "ClearData"), N<TextureButton>("Btn_Close").OnPressed(settings, "Disappear")));

        // The version and policy panels start hidden, close through their own button, and animate
        // at 0.2 like the message panel.
        var versionPanel = N<VersionPanel>("VersionPanel", "Visible", false, "animateSpeed", 0.2f);
        versionPanel.With(N<Tween>("Tween"), N<Label>("Log", "Text", "V 1.8 更新内容"), N<TextureButton>("Btn_Close").OnPressed(versionPanel, "Disappear"));
        var policyPanel = N<PolicyPanel>("PolicyPanel", "Visible", false, "animateSpeed", 0.2f);
        policyPanel.With(N<Tween>("Tween"), N<Label>("Policy", "Text", "隐私政策"), N<TextureButton>("Btn_Agree").OnPressed(policyPanel, "Disappear"));

        // Btn_Research, Btn_Challenges and Btn_UnitInfo change scene with a 0.3 delay;
        // Btn_Settings opens the hidden settings panel, which is a sibling in the same layer.
        var ui = N<CanvasLayer>("UI").With(infoPanel, messagePanel, N<MoneyPanel>("Money"),
            N<Btn_Research>("Btn_Research", "scene", ResearchScene, "delay", 0.3f),
            N<ChangeSceneButton>("Btn_Challenges", "scene", ChallengeScreen, "delay", 0.3f),
            N<ChangeSceneButton>("Btn_UnitInfo", "scene", UnitInfo, "delay", 0.3f),
            N<TextureButton>("Btn_Settings").OnPressed(settings, "Appear"), settings, versionPanel, policyPanel,
            N<VersionCodeLabel>("Version"), TipPanel(), N<UIMask>("UIMask", "animateSpeed", 0.5f).With(N<Tween>("Tween")));

        // The research point has possibility 1 and amount 1. The adders carry UpdateMsg with
        // lastVersionCode 8 and Msg1-1 with 9. The second also requires key Levels to reach 1, the
        // key the FirstWin challenge counts.
        return N<Node2D>("PlanetSystem").With(N<InputManager>("InputManager"), cam, levels, updateMessage, victoryMessage,
            N<ResearchPointMark>("ResearchPoint", "descriptions", A("捡到了敌军残骸", "发现了古代遗迹"), "possibility", 1f, "amount", 1,
                "Position", new Vector2(300, 200)).With(N<Sprite>("Icon"), N<Sprite>("Eff"), N<Particles2D>("GetEff", "Lifetime", 0.5f), Circle(30)),
            ui, clearer, N<VersionProgressAdder>("UpdateMessageAdder", "progressKey", "UpdateMsg", "lastVersionCode", 8),
            N<ConditionalProgressAdder>("VictoryMessageAdder", "progressKey", "Msg1-1", "lastVersionCode", 9, "requiredKey", "Levels", "requiredValue", 1),
            N<ChallengeTipper>("ChallengeTipper"), N<SceneTracer>("SceneTracer", "currentScenePath", Map), N<MusicPlayer>("Music", "Key", "Map"));
    }

    /// <summary>
    /// Both level marks share grey 0.4 for locked, GreenYellow for passed, a Blink animation and a
    /// Circle of 40.
    /// </summary>
    private static LevelMark LevelMark(string id, string title, string desc, string scene, bool requireUnlock, Vector2 position)
    {
        return N<LevelMark>(id, "ID", id, "Title", title, "Description", desc, "ScenePath", scene, "RequireUnlock", requireUnlock,
            "lockedColor", new Color(0.4f, 0.4f, 0.4f), "passedColor", Colors.GreenYellow, "Position", position)
            .With(N<AnimationEffect>("Anim", "animationName", "Blink"), N<Sprite>("Eff"), Circle(40));
    }

    private static MessageMark MessageMark(string name, string title, string content, string key, Vector2 position)
    {
        // requiredProgress is 1 for every message mark, so marks differ only in key, text and
        // position.
        return N<MessageMark>(name, "title", title, "content", content, "requiredProgressKey", key, "requiredProgress", 1, "Position", position)
            .With(N<AnimationEffect>("Anim", "animationName", "Blink"), Circle(30));
    }

    /// <summary>
    /// Each audio entry is a slider and a value label in an HBox; type picks Master, Music or
    /// Effect.
    /// </summary>
    private static AudioSettingEntry AudioEntry(string name, AudioType type) =>
        N<AudioSettingEntry>(name, "type", type).With(N<HBoxContainer>("HBox").With(N<HSlider>("Slider"), N<Label>("Value")));

    /// <summary>
    /// Works for any CheckSettingEntry with a parameterless constructor and gives it one
    /// toggle-mode TextureButton named Check.
    /// </summary>
    private static T CheckEntry<T>(string name) where T : CheckSettingEntry, new() =>
        N<T>(name).With(N<TextureButton>("Check", "ToggleMode", true));

    private static Node Research()
    {
        // The info panel fills y 480 to 720 (480 + 240) and reaches the camera through ../../Cam,
        // up from UI to the Research root; the tree reaches the panel through ../UI/Panel.
        var panel = N<ResearchInfoPanel>("Panel", "camPath", "../../Cam", "animateLength", 0.2f, "textAnimateLength", 0.3f,
            "RectPosition", new Vector2(0, 480), "RectSize", new Vector2(1280, 240)).With(
            N<MarginContainer>("Content").With(N<HBoxContainer>("H").With(
                N<VBoxContainer>("Text").With(N<Label>("Title"), N<ScrollContainer>("Scroll").With(N<Label>("Desc"))),
                N<VBoxContainer>("Btn").With(N<Label>("Price"), N<TextureButton>("Btn_Research")))), N<Tween>("Tween"));
        // Child positions are relative to their parent, so Factory at (0, 200) under Miner at (0,
        // 200) under Solar at (200, 0) ends at (200, 400) in tree space. MG and Solar cost 0,
        // their follow-ups 10, and Factory 15.
        var tree = N<ResearchTree>("Tree", "panelPath", "../UI/Panel").With(
            ResearchNode("MG", "机枪塔", "基础炮塔", 0, new Vector2(-200, 0),
                ResearchNode("Laser", "激光塔", "解锁激光塔", 10, new Vector2(-100, 200)),
                ResearchNode("MG2", "双管机枪", "机枪塔可以升级为双管机枪塔", 10, new Vector2(100, 200))),
            ResearchNode("Solar", "太阳能板", "基础资源建筑", 0, new Vector2(200, 0),
                ResearchNode("Miner", "采矿机", "解锁采矿机", 10, new Vector2(0, 200),
                    ResearchNode("Factory", "工厂", "解锁工厂，可以制造舰船", 15, new Vector2(0, 200)))));
        return N<Node2D>("Research").With(N<FollowCamera>("Cam", "Current", true), tree,
            N<CanvasLayer>("UI").With(panel, N<MoneyPanel>("Money"), N<ChangeSceneButton>("Back", "scene", "@last", "delay", 0.3f)),
            N<MusicPlayer>("Music", "Key", "Map"));
    }

    private static ResearchNode ResearchNode(string id, string title, string desc, int cost, Vector2 position, params Node[] next)
    {
        // Fixed parts come first and the next nodes after them, so follow-up research nodes are
        // the last children.
        var node = N<ResearchNode>(id, "id", id, "title", title, "description", desc, "cost", cost, "disabledColor", new Color(0.4f, 0.4f, 0.4f),
            "doneColor", Colors.GreenYellow, "Position", position)
            .With(N<Sprite>("Outline"), N<Particles2D>("Effect"), N<Line2D>("Line"), Circle(40), N<DebugText>("DebugText")).With(next);
        // Every research node joins group r.
        node.AddToGroup("r");
        return node;
    }

    private static Node ChallengeScreenScene()
    {
        // Entries come from the ChallengeEntryPrefab path; the back button, like the other
        // screens', targets @last.
        return N<Control>("Challenges").With(N<ChallengeList>("List", "entry", S(ChallengeEntryPrefab)),
            N<ChangeSceneButton>("Back", "scene", "@last", "delay", 0.3f), N<MusicPlayer>("Music", "Key", "Map"));
    }

    private static Node ChallengeEntry()
    {
        // lockedTexture uses the Res texture, and Icon, Title and Desc sit in an HBox and VBox.
        return N<ChallengeEntry>("Entry", "lockedTexture", Tex("Res")).With(N<HBoxContainer>("HBox").With(N<TextureRect>("Icon"),
            N<VBoxContainer>("VBox").With(N<Label>("Title"), N<Label>("Desc"))));
    }

    /// <summary>
    /// The achievements, on progress keys that the game produces.
    /// </summary>
    private static Node ChallengeList()
    {
        // The node name and key are both the key argument, and the icon comes from Tex with the
        // given name.
        ChallengeRegisterer C(string key, string title, string desc, string hint, string progressKey, int value, string icon) =>
            N<ChallengeRegisterer>(key, "key", key, "title", title, "desc", desc, "hint", hint, "progressKey", progressKey,
                "progressValue", value, "icon", Tex(icon));
        // Levels 1 and MG 10 use keys also named by the map's ConditionalProgressAdder and the
        // level's ProgressTipper; 1-1 with 3 uses the first level's id, and TotalTimeMin counts to
        // 30.
        return N<Node>("Challenges").With(
            C("FirstWin", "初战告捷", "通过任意一关", "通过一关", "Levels", 1, "Res"),
            C("Veteran", "老兵", "通过第一关三次", "多次通过第一关", "1-1", 3, "Shield"),
            C("Gunner", "机枪手", "建造十座机枪塔", "建造机枪塔", "MG", 10, "Manufacture"),
            C("Devoted", "忠实玩家", "游玩三十分钟", "多玩一会", "TotalTimeMin", 30, "Buff"));
    }

    private static Node UnitInfoScene()
    {
        // The displayer reaches Anchor as a sibling through ../Anchor and Name and Desc as its own
        // children; InfoList rows use the InfoEntry prefab.
        var displayer = N<ItemInfoDisplayer>("Info", "anchorPath", "../Anchor", "namePath", "Name", "descPath", "Desc", "infoEntry", S(InfoEntryPrefab))
            .With(N<Label>("Name"), N<Label>("Desc").With(N<Tween>("Tween")), N<VBoxContainer>("Body").With(N<ScrollContainer>("Scroll").With(N<VBoxContainer>("InfoList"))));
        // Only MG gets an extra row, Spread, on turret index 0; enemy ships, Drone, Fighter,
        // Miner, MG2 and Outpost have no DataRect here.
        var root = N<Control>("UnitInfo").With(N<Node2D>("Anchor"), displayer,
            DataRect("MG", N<ExtraDataForDisplay>("Spread", "dataName", "散射", "value", "小", "turretIndex", 0)),
            DataRect("Laser"), DataRect("Solar"), DataRect("ShieldGen"), DataRect("Hive"), DataRect("Booster"), DataRect("Interceptor"),
            DataRect("Factory"), DataRect("Base"));
        return root.With(N<ChangeSceneButton>("Back", "scene", "@last", "delay", 0.3f), N<MusicPlayer>("Music", "Key", "Map"));
    }

    /// <summary>
    /// The node name and unit path both come from the unit name, so each DataRect can be found by
    /// that name.
    /// </summary>
    private static DataRect DataRect(string unit, params Node[] extras) => N<DataRect>(unit, "unit", S(UnitPath(unit))).With(extras);

    private static Node InfoEntry() => N<InfoEntry>("InfoEntry").With(N<TextureRect>("Icon"), N<Label>("Name"), N<Label>("Value"));
}
