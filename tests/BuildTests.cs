/*
 * Drives level 1-1 through the Play harness with text commands (press, touch, move, release) to
 * check the build menu, the placement shadow and its confirm buttons, costs and refunds, upgrades,
 * unit purchases, rally points and attack orders. Touch turns a world point into screen
 * coordinates, so the commands hit the same place even after the camera has scrolled. Build chains
 * press, touch, release and confirm into one call and returns the placed unit. Each test opens its
 * own Play in a using block, and some research states are set before EnterLevel.
 */
using System.Linq;
using Godot;
using Xunit;

/// <summary>Building, selling and upgrading, buying units and giving orders in level 1-1.</summary>
public class BuildTests
{
    /// <summary>
    /// Prefix of the right panel's entry lists; a list folder such as Build/ or Unit/ and then an
    /// entry id follow it.
    /// </summary>
    public const string Menu = "Level/GameUI/RightPanel/VBox/EntryMenu/Scroll/";
    private const string Yes = "Level/Instances/ShadowParent/Btns/Btn_Yes";

    /// <summary>
    /// The command carries pointer index 0 and the screen point. FormattableString.Invariant writes
    /// the coordinates with a dot as the decimal separator in any culture.
    /// </summary>
    private static Play Touch(Play play, string what, Vector2 world)
    {
        var p = play.ScreenOf(world);
        return play.Do(System.FormattableString.Invariant($"{what} 0 {p.x} {p.y}"));
    }

    /// <summary>Builds an entry's unit on a cell centre, as a player does, and returns it.</summary>
    public static Unit Build(Play play, string entry, Vector2 world, string list = "Build/")
    {
        play.Do("press " + Menu + list + entry + "/EntryPanel");
        Touch(play, "touch", world);
        Touch(play, "release", world);
        // Single needs exactly one unit under ShadowParent, so any earlier placement must already
        // have been confirmed or cancelled.
        var unit = Instances.ShadowParent.GetChildren().OfType<Unit>().Single();
        // The short wait lets the confirmation finish before the caller looks at credit or the
        // map.
        play.Do("press " + Yes).Wait(0.05f);
        return unit;
    }

    [Fact]
    public void AnEntryPlacesItsBuildingWhereItMayStand()
    {
        using var play = new Play().EnterLevel();
        // With no research, level 1-1 offers only MG and Solar, in that order.
        Assert.Equal(new[] { "MG", "Solar" }, play.Get<Node>(Menu + "Build").GetChildren().OfType<Entry>().Select(e => e.id));
        int credit = Game.Player.GetCredit();
        play.Do("press " + Menu + "Build/MG/EntryPanel").Wait(0.3f);
        var shadow = Instances.ShadowParent;
        var yes = play.Get<SafeButton>(Yes);
        // Pressing an entry enters build mode and pauses the tree. The shadow starts at (32, 32),
        // and the right panel slides out to x 1280. A red tint with Yes hidden marks a spot where
        // the building may not stand.
        Assert.True(Game.Instance.IsBuildMode && play.Start.Tree.Paused);
        Assert.Equal(new Vector2(32, 32), shadow.Position);
        Assert.Equal(1280, GameUI.RightPanel.RectPosition.x);
        Assert.False(yes.Visible);
        Assert.Equal(new Color(1, 0.2f, 0.2f, 0.6f), shadow.Modulate);

        // At (224, -32) the MG may stand, so the shadow snaps there, turns white and shows Yes. At
        // (480, -32) it may not, and Yes is hidden again.
        Touch(play, "touch", new Vector2(224, -32));
        Assert.Equal(new Vector2(224, -32), shadow.Position);
        Assert.True(yes.Visible);
        Assert.Equal(new Color(1, 1, 1, 0.6f), shadow.Modulate);
        Touch(play, "move", new Vector2(480, -32));
        Assert.False(yes.Visible);

        // With the offset setting the shadow sits 64 px up and left of the finger.
        GlobalData.BuildShadowOffset = true;
        // The finger at (288, 32), less the 64 px offset, puts the shadow on the same cell centre.
        Touch(play, "move", new Vector2(224 + 64, -32 + 64));
        Assert.Equal(new Vector2(224, -32), shadow.Position);
        GlobalData.BuildShadowOffset = false;

        // At the screen's edge the camera scrolls and the shadow follows.
        var cam = Instances.MainCamera;
        // A pointer held at x 40, near the left edge, scrolls the camera left by about 100 px in
        // half a second.
        play.Do("move 0 40 360").Wait(0.5f);
        Assert.InRange(cam.Position.x, -110, -90);
        // ScreenOf is asked again after the scroll, so the same world point is reached from a new
        // screen point.
        Touch(play, "move", new Vector2(224, -32));
        Touch(play, "release", new Vector2(224, -32));

        play.Do("press " + Yes).Wait(0.3f);
        var mg = HTileMap.Instance.GetChildren().OfType<Unit>().Single(u => u.name == "机枪塔");
        Assert.Equal(new Vector2(224, -32), mg.Position);
        // Cell centres lie at 32 + 64k, so (224, -32) is the centre of cell (3, -1).
        Assert.True(HTileMap.Instance.IsBuildingOccupied(new Vector2(3, -1)));
        // The MG costs 50 and keeps 25, half of that, as its refund.
        Assert.Equal(credit - 50, Game.Player.GetCredit());
        Assert.Equal(25, mg.ReturnCredit);
        Assert.True(play.Get<TextureProgress>(Menu + "Build/MG/Progress").Value > 0);
        Assert.False(Game.Instance.IsBuildMode || play.Start.Tree.Paused);
        // Leaving build mode unpauses the tree and brings the right panel back to x 980.
        Assert.Equal(980, GameUI.RightPanel.RectPosition.x);

        // Cancelling leaves nothing; an ore-only entry stands on ore alone; an entry the credit cannot pay refuses.
        play.Do("press " + Menu + "Build/Solar/EntryPanel", "press Level/Instances/ShadowParent/Btns/Btn_No").Wait(0.05f);
        Assert.Empty(Instances.ShadowParent.GetChildren().OfType<Unit>());
        Assert.Equal(credit - 50, Game.Player.GetCredit());
        // Adding the difference sets credit to exactly 10, too little for Solar. So the press
        // leaves the pointer Normal and paints the price red.
        Game.Player.AddCredit(10 - Game.Player.GetCredit());
        play.Wait(0.3f).Do("press " + Menu + "Build/Solar/EntryPanel");
        Assert.Equal(PointerState.Normal, BuildController.Instance.State);
        Assert.Equal(Colors.Red, play.Get<Label>(Menu + "Build/Solar/EntryPanel/HBoxContainer/Text/Credit/Credit").Modulate);
    }

    [Fact]
    public void TheMenuKeepsResearchedEntriesAndBuildModeDimsAndLocks()
    {
        using var play = new Play();
        // The state is set before EnterLevel, so the menu built for the level already lists Miner.
        ResearchData.SetState("Miner", true);
        play.EnterLevel();
        Assert.Equal(new[] { "MG", "Solar", "Miner" }, play.Get<Node>(Menu + "Build").GetChildren().OfType<Entry>().Select(e => e.id));
        play.Do("press " + Menu + "Build/Miner/EntryPanel");
        // The Miner refuses the cell at (160, 32) and accepts the one at (224, 32).
        Touch(play, "touch", new Vector2(160, 32));
        Assert.False(play.Get<SafeButton>(Yes).Visible);
        Touch(play, "move", new Vector2(224, 32));
        Assert.True(play.Get<SafeButton>(Yes).Visible);
        Touch(play, "release", new Vector2(224, 32));
        play.Do("press Level/Instances/ShadowParent/Btns/Btn_No");

        // The group buttons choose which entry list is visible.
        play.Do("press Level/GameUI/RightPanel/VBox/Group/Unit");
        Assert.True(play.Get<EntryList>(Menu + "Unit").Visible);
        Assert.False(play.Get<EntryList>(Menu + "Build").Visible);

        // The build-mode button on its own pauses the tree, dims the starfield to 30, 30, 30 and
        // shows the range circles of the Base and of the Outpost turret. While it is on, Pause
        // does not open the pause panel.
        play.Do("press Level/GameUI/Btn_BuildMode").Wait(0.3f);
        Assert.True(Game.Instance.IsBuildMode && play.Start.Tree.Paused);
        Assert.Equal(Color.Color8(30, 30, 30), play.Get<ParallaxLayer>("Level/Background/Stars").Modulate);
        Assert.Equal(1, play.Get<CircleLine>("Level/HTileMap/Base/Building/Base/Circle").Modulate.a);
        Assert.Equal(1, play.Get<CircleLine>("Level/HTileMap/Outpost/Turret/Range/Display").Modulate.a);
        play.Do("press Level/GameUI/Btn_Pause");
        Assert.False(play.Get<PausePanel>("Level/PausePanel").Visible);

        play.Do("press Level/GameUI/Btn_BuildMode").Wait(0.3f);
        Assert.False(Game.Instance.IsBuildMode || play.Start.Tree.Paused);
        Assert.Equal(Colors.White, play.Get<ParallaxLayer>("Level/Background/Stars").Modulate);
        Assert.Equal(0, play.Get<CircleLine>("Level/HTileMap/Base/Building/Base/Circle").Modulate.a);
        // After build mode ends, the Pause button's mouse filter is Stop, so it handles clicks.
        Assert.Equal(Control.MouseFilterEnum.Stop, play.Get<Control>("Level/GameUI/Btn_Pause").MouseFilter);

        // The build-button setting switches the button sets at once.
        play.Do("press Level/GameUI/RightPanel/VBox/Group/Build", "press " + Menu + "Build/MG/EntryPanel");
        GlobalData.IsBuildButtonAtRightBottom = true;
        Assert.True(play.Get<Control>("Level/GameUI/RightBottomBtns").Visible);
        Assert.False(play.Get<Node2D>("Level/Instances/ShadowParent/Btns").Visible);
        // The right-bottom No cancels the placement just as the shadow's own No does.
        play.Do("press Level/GameUI/RightBottomBtns/Btn_No");
        Assert.Equal(PointerState.Normal, BuildController.Instance.State);
    }

    [Fact]
    public void UnitsAreSoldUpgradedBoughtAndGivenOrders()
    {
        using var play = new Play();
        ResearchData.SetState("Factory", true);
        play.EnterLevel();
        var mg = Build(play, "MG", new Vector2(224, -32));
        int credit = Game.Player.GetCredit();

        // Tapping a built unit slides the left panel in to x 0 with its name and description. With
        // MG2 not yet researched, the Upgrade label stays hidden.
        play.Tap(mg.Position).Wait(0.3f);
        const string panel = "Level/GameUI/LeftPanel/Content/V/";
        Assert.Equal("机枪塔", play.Get<Label>(panel + "Name").Text);
        Assert.Equal("快速射击的炮塔", play.Get<Label>(panel + "Description").Text);
        Assert.Equal(0, GameUI.LeftPanel.RectPosition.x);
        Assert.False(play.Get<Label>(panel + "Upgrade").Visible);
        // Selling pays back the 25 recorded at build time, frees the unit and empties cell (3,
        // -1).
        play.Do("press " + panel + "Btn_Destory").Wait(0.05f);
        Assert.False(Godot.Object.IsInstanceValid(mg));
        Assert.Equal(credit + 25, Game.Player.GetCredit());
        Assert.False(HTileMap.Instance.IsBuildingOccupied(new Vector2(3, -1)));

        ResearchData.SetState("MG2", true);
        play.Wait(3);
        mg = Build(play, "MG", new Vector2(224, -32));
        credit = Game.Player.GetCredit();
        play.Tap(mg.Position).Wait(0.05f);
        Assert.True(play.Get<Label>(panel + "Upgrade").Visible);
        // Upgrading replaces the MG with a 双管机枪塔 on the same spot for 80 credit.
        play.Do("press " + panel + "Scroll/Entries/MG2/EntryPanel").Wait(0.05f);
        var upgraded = HTileMap.Instance.GetChildren().OfType<Unit>().Single(u => u.name == "双管机枪塔");
        Assert.Equal(new Vector2(224, -32), upgraded.Position);
        Assert.Equal(credit - 80, Game.Player.GetCredit());

        // A factory adds its ship to the menu; buying one sends it out.
        Game.Player.AddCredit(300);
        // The Factory entry is listed because its research was set before entering, and the extra
        // 300 credit pays for it.
        var factory = Build(play, "Factory", new Vector2(-192, -256));
        Assert.Equal(new[] { "Fighter" }, play.Get<Node>(Menu + "Unit").GetChildren().OfType<Entry>().Select(e => e.id));
        credit = Game.Player.GetCredit();
        play.Do("press Level/GameUI/RightPanel/VBox/Group/Unit", "press " + Menu + "Unit/Fighter/EntryPanel");
        var fighter = HTileMap.Instance.GetChildren().OfType<Unit>().Single(u => u.name == "战斗机");
        // A bought fighter is sent to a point 100 px from the world origin.
        Assert.Equal(100, fighter.GetNode<Ship>("Ship").TargetPosition.Length(), 2);
        Assert.Equal(credit - 50, Game.Player.GetCredit());
        var second = CombatTests.Place("Fighter", new Vector2(-100, 0));

        // A tap on empty ground is the rally point; the ships gather around it in rings.
        play.Tap(new Vector2(300, 300));
        Assert.Equal(new Vector2(300, 300), Game.Player.GetAssemblePoint());
        Assert.Equal(new Vector2(300, 300), Instances.AssemblePointer.Position);
        Assert.Equal(Colors.White, Instances.AssemblePointer.Modulate);
        Assert.Equal(new Vector2(300, 300), fighter.GetNode<Ship>("Ship").TargetPosition);
        // The first fighter takes the rally point itself. The second sits on the first ring, 60 px
        // out at an angle of π/3 (60°).
        var ring = second.GetNode<Ship>("Ship").TargetPosition - new Vector2(300, 300);
        Assert.Equal(60, ring.Length(), 2);
        Assert.Equal(Mathf.Pi / 3, ring.Angle(), 2);
        play.Wait(4);
        Assert.True((fighter.Position - new Vector2(300, 300)).Length() < 100);

        // A tap on an enemy building sets every building's target, but the Base's healer's.
        var built = Build(play.Do("press Level/GameUI/RightPanel/VBox/Group/Build"), "MG", new Vector2(224, 160));
        var outpost = play.Get<Unit>("Level/HTileMap/Outpost");
        play.Tap(outpost.Position);
        // Both MGs now target the outpost, while the Base's first turret keeps a different target.
        Assert.Same(outpost, upgraded.Turrets[0].GetTarget());
        Assert.Same(outpost, built.Turrets[0].GetTarget());
        Assert.NotSame(outpost, Base.Unit.Turrets[0].GetTarget());
        Assert.Equal("前哨站", play.Get<Label>(panel + "Name").Text);
        // An enemy shows in the panel, but its sell button is hidden.
        Assert.False(play.Get<TextureButton>(panel + "Btn_Destory").Visible);
        outpost.TakeDamage(100000, 0, DamageType.Laser);
        play.Wait(0.05f);
        // Once the target is destroyed, it is gone from the turret after one short wait.
        Assert.Null(built.Turrets[0].GetTarget());

        // A unit selected before the one shown leaves the panel up when it is destroyed.
        play.Tap(built.Position).Tap(factory.Position).Wait(0.3f);
        built.TakeDamage(100000, 0, DamageType.Laser);
        play.Wait(0.3f);
        // The left panel stays at x 0 because the factory, not the destroyed MG, is the unit
        // shown.
        Assert.Equal(0, GameUI.LeftPanel.RectPosition.x);

        // Selling the factory takes its ship off the menu.
        play.Tap(factory.Position).Do("press " + panel + "Btn_Destory").Wait(0.05f);
        Assert.Empty(play.Get<Node>(Menu + "Unit").GetChildren().OfType<Entry>());
    }
}
