/*
 * Tests the planet system map screen and the research screen. Taps and drags are sent through
 * Play, and then the level info panel, level marks, message marks, research point mark, camera and
 * research tree are read back. The panels count as shown at y 420 or 480 and as hidden at 720.
 * Several tests close with a new Play on the same user directory, to check that research points
 * and research states are read back on the next start.
 */
using Godot;
using Xunit;

/// <summary>The map and research screens.</summary>
public class MapTests
{
    private const string Panel = "PlanetSystem/UI/LevelInfoPanel/H/";

    [Fact]
    public void TappingALevelShowsItAndItsButtonLoadsIt()
    {
        using var play = new Play();
        // A tap on an available level selects its mark, fills the panel, and points the panel's
        // button at the Level1 scene.
        play.Tap("PlanetSystem/Levels/1-1");
        Assert.Equal("第一关", play.Get<Label>(Panel + "Text/Title").Text);
        Assert.Equal("敌军的先头部队正在逼近", play.Get<Label>(Panel + "Text/Scroll/Desc").Text);
        var button = play.Get<ChangeSceneButton>(Panel + "Btns/Btn");
        Assert.False(button.Disabled);
        Assert.Equal(Scenes.Level1, button.scene);

        // Dragging the camera deselects and hides the panel.
        Assert.True(play.Get<LevelMark>("PlanetSystem/Levels/1-1").IsSelected);
        play.Wait(0.35f);
        Assert.Equal(420, play.Get<Control>("PlanetSystem/UI/LevelInfoPanel").RectPosition.y);
        // A 40 px drag counts as a camera move: it deselects the mark and slides the panel down to
        // 720.
        play.Do("touch 0 600 300", "move 0 640 300", "release 0 640 300").Wait(0.35f);
        Assert.False(play.Get<LevelMark>("PlanetSystem/Levels/1-1").IsSelected);
        Assert.Equal(720, play.Get<Control>("PlanetSystem/UI/LevelInfoPanel").RectPosition.y);

        // A locked level leaves the panel as it was.
        play.Tap("PlanetSystem/Levels/1-2");
        Assert.Equal("第一关", play.Get<Label>(Panel + "Text/Title").Text);
        Assert.False(play.Get<LevelMark>("PlanetSystem/Levels/1-2").IsSelected);

        // The scene is still PlanetSystem 0.2 s after the press and is Level1 0.4 s later.
        play.Do("press " + Panel + "Btns/Btn").Wait(0.2f);
        Assert.Equal("PlanetSystem", play.Scene.Name);
        play.Wait(0.4f);
        Assert.Equal(Scenes.Level1, play.Scene.Filename);
    }

    [Fact]
    public void APassedLevelIsTakenAndUnlocksTheNextOnTheNextVisit()
    {
        using var play = new Play();
        Assert.Equal(LevelState.Locked, play.Get<LevelMark>("PlanetSystem/Levels/1-2").State);
        // Setting 1-1 to Passed does not refresh the marks already on screen, so the scene is
        // reloaded before 1-2 reads Available.
        LevelData.SetState("1-1", LevelState.Passed);
        play.Start.Tree.ReloadCurrentScene();
        play.Wait(0.1f);
        Assert.Equal(LevelState.Avaliable, play.Get<LevelMark>("PlanetSystem/Levels/1-2").State);

        // A passed level shows the taken tip and a disabled load button.
        play.Tap("PlanetSystem/Levels/1-1");
        Assert.Equal("已占领", play.Get<Label>(Panel + "Btns/Tip").Text);
        Assert.True(play.Get<ChangeSceneButton>(Panel + "Btns/Btn").Disabled);

        // After a drag has hidden the panel, the next level raises it again.
        play.Do("touch 0 600 300", "move 0 800 300", "release 0 800 300").Wait(0.35f);
        play.Tap("PlanetSystem/Levels/1-2").Wait(0.35f);
        Assert.Equal("无尽防线", play.Get<Label>(Panel + "Text/Title").Text);
        Assert.Equal(420, play.Get<Control>("PlanetSystem/UI/LevelInfoPanel").RectPosition.y);
    }

    [Fact]
    public void MessagesShowOnTheirProgressAndResearchPointsAreCollected()
    {
        // This session is not in a using block because it is disposed by hand before the second
        // session opens the same user directory.
        var play = new Play();
        var message = play.Get<MessageMark>("PlanetSystem/VictoryMessage");
        Assert.False(message.Visible);
        // Adding Msg1-1 progress makes the victory mark visible at once, and opening its message
        // hides the mark.
        ProgressData.AddProgress("Msg1-1", 1);
        Assert.True(message.Visible);
        play.Tap("PlanetSystem/VictoryMessage").Wait(0.3f);
        Assert.True(play.Get<MessagePanel>("PlanetSystem/UI/MessagePanel").Visible);
        Assert.Equal("捷报", play.Get<Label>("PlanetSystem/UI/MessagePanel/VBox/Title/Label").Text);
        Assert.Equal("第一关已经占领，新的区域开放了", play.Get<Label>("PlanetSystem/UI/MessagePanel/VBox/Scroll/Content").Text);
        Assert.False(message.Visible);
        // A message tapped while the panel is still closing shows it again.
        ProgressData.AddProgress("UpdateMsg", 1);
        // Close is pressed and the update mark tapped in the same step, while the panel is still
        // closing; a second later the panel is visible again.
        play.Do("press PlanetSystem/UI/MessagePanel/Btn_Close").Tap("PlanetSystem/UpdateMessage").Wait(1);
        Assert.True(play.Get<MessagePanel>("PlanetSystem/UI/MessagePanel").Visible);

        // Two taps on the research point mark grant only 1 point, and the tip text gains the line
        // for that point.
        play.Tap("PlanetSystem/ResearchPoint").Tap("PlanetSystem/ResearchPoint");
        Assert.Equal(1, GlobalData.ResearchPoint);
        Assert.EndsWith("\n研究点数+1", play.Get<Label>("PlanetSystem/UI/TipPanel/H/Text").Text);
        // The mark hides after a real-time delay of the burst's 0.5 s, which a slow machine may give late.
        Assert.True(play.Until(() => !play.Get<ResearchPointMark>("PlanetSystem/ResearchPoint").Visible, 5));

        // The point is kept for the next start.
        play.Dispose();
        using var again = new Play(play.UserDir);
        Assert.Equal(1, GlobalData.ResearchPoint);
    }

    [Fact]
    public void OneFingerMovesTheCameraAndTwoFingersZoomIt()
    {
        using var play = new Play();
        var cam = play.Get<MainCamera>("PlanetSystem/Cam");
        // Trace: a drag of 50 px right and 50 px up moves the camera to (-60, 60), opposite to the
        // finger and scaled by 1.2.
        play.Do("touch 0 600 300", "move 0 650 300", "move 0 650 250", "release 0 650 250");
        Assert.Equal(-60, cam.Position.x, 3);
        Assert.Equal(60, cam.Position.y, 3);

        // A 4000 px drag is clamped, and the camera's x stops at -1500 + 640, which is -860.
        play.Do("touch 0 -2000 0", "move 0 2000 0", "release 0 2000 0");
        Assert.Equal(-1500 + 640, cam.Position.x);

        // Spreading two fingers from 200 to 400 px apart gives zoom 0.5. Pinching them to 5 px
        // apart stops at zoom 2.
        play.Do("touch 0 500 360", "touch 1 700 360", "move 1 900 360").Wait(0.5f);
        Assert.Equal(new Vector2(0.5f, 0.5f), cam.Zoom);
        play.Do("move 1 520 360", "move 1 505 360").Wait(0.5f);
        Assert.Equal(new Vector2(2, 2), cam.Zoom);
        play.Do("release 1 505 360", "release 0 500 360");
    }

    [Fact]
    public void ResearchingSpendsPointsAndOpensTheNextResearches()
    {
        string dir;
        using (var play = new Play())
        {
            dir = play.UserDir;
            // With 12 points set and the scene reloaded, the research button turns yellow. After
            // spending down to 2 it is no longer yellow.
            GlobalData.ResearchPoint = 12;
            play.Start.Tree.ReloadCurrentScene();
            play.Wait(0.1f);
            Assert.Equal(Colors.Yellow, play.Get<Btn_Research>("PlanetSystem/UI/Btn_Research").Modulate);
            play.Do("press PlanetSystem/UI/Btn_Research").Wait(0.5f);
            const string info = "Research/UI/Panel/Content/H/";
            var research = play.Get<TextureButton>(info + "Btn/Btn_Research");

            // Factory sits behind Miner, which is not researched, so its price of 15 is shown and
            // the button is disabled.
            play.Tap("Research/Tree/Solar/Miner/Factory").Wait(0.3f);
            Assert.Equal("工厂", play.Get<Label>(info + "Text/Title").Text);
            Assert.Equal("需要研究前置技术", play.Get<Label>(info + "Text/Scroll/Desc").Text);
            Assert.Equal("研究点\n15", play.Get<Label>(info + "Btn/Price").Text);
            Assert.True(research.Disabled);

            play.Tap("Research/Tree/MG/MG2");
            Assert.Equal("机枪塔可以升级为双管机枪塔", play.Get<Label>(info + "Text/Scroll/Desc").Text);
            Assert.False(research.Disabled);

            // Trace: Laser costs 10, and 12 - 10 leaves 2. Laser becomes Done, MG2 becomes
            // Available, and the minimum research cost becomes 10.
            play.Tap("Research/Tree/MG/Laser");
            Assert.False(research.Disabled);
            play.Do("press " + info + "Btn/Btn_Research");
            Assert.Equal(2, GlobalData.ResearchPoint);
            Assert.Equal(ResearchState.Done, play.Get<ResearchNode>("Research/Tree/MG/Laser").state);
            Assert.Equal("已研究", play.Get<Label>(info + "Btn/Price").Text);
            Assert.Equal(ResearchState.Available, play.Get<ResearchNode>("Research/Tree/MG/MG2").state);
            Assert.Equal(10, GlobalData.MiniumResearchCost);

            // Dragging the tree moves its camera and hides the panel.
            Assert.Equal(480, play.Get<Control>("Research/UI/Panel").RectPosition.y);
            // A 100 px drag to the left leaves the research camera 100 px to the right of the
            // Laser node and hides the panel at 720.
            play.Do("touch 0 600 300", "move 0 500 300", "release 0 500 300").Wait(0.3f);
            Assert.Equal(720, play.Get<Control>("Research/UI/Panel").RectPosition.y);
            Assert.Equal(play.Get<ResearchNode>("Research/Tree/MG/Laser").GlobalPosition.x + 100, play.Get<Camera2D>("Research/Cam").Position.x, 2);

            play.Do("press Research/UI/Back").Wait(0.5f);
            Assert.Equal("PlanetSystem", play.Scene.Name);
            Assert.NotEqual(Colors.Yellow, play.Get<Btn_Research>("PlanetSystem/UI/Btn_Research").Modulate);
        }
        // The new session on the same directory reads back Laser as Done, MG2 as Available,
        // Factory as still Locked, and 2 points.
        using var again = new Play(dir);
        again.Do("press PlanetSystem/UI/Btn_Research").Wait(0.5f);
        Assert.Equal(ResearchState.Done, again.Get<ResearchNode>("Research/Tree/MG/Laser").state);
        Assert.Equal(ResearchState.Available, again.Get<ResearchNode>("Research/Tree/MG/MG2").state);
        Assert.Equal(ResearchState.Locked, again.Get<ResearchNode>("Research/Tree/Solar/Miner/Factory").state);
        Assert.Equal(2, GlobalData.ResearchPoint);
    }
}
