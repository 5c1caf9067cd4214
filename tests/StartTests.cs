/*
 * Tests what a start of the game sets up and keeps: the six .td save files, settings, research,
 * level and progress data, the playtime counter, the first-start version and policy panels, and
 * the music manager. The persistence tests change data in one Play, dispose it, and read the
 * values back in a second Play on the same user directory. The aliases take only File and Path
 * from System.IO, so Godot's types of the same names do not clash.
 */
using File = System.IO.File;
using Path = System.IO.Path;
using System.Linq;
using Godot;
using Xunit;

/// <summary>The start: saved data, settings, version and policy panels, music.</summary>
public class StartTests
{
    private const string Ui = "PlanetSystem/UI/";

    [Fact]
    public void ASecondStartReadsBackWhatTheFirstSaved()
    {
        string dir;
        using (var first = new Play())
        {
            dir = first.UserDir;
            // A first start writes all six save files, and global.td holds both a Global and a
            // Setting section.
            foreach (var f in new[] { "global.td", "levels.td", "progress.td", "research.td", "tipper.td", "challenge.td" })
                Assert.True(File.Exists(Path.Combine(dir, f)), f);
            Assert.Contains("[Global]", File.ReadAllText(Path.Combine(dir, "global.td")));
            Assert.Contains("[Setting]", File.ReadAllText(Path.Combine(dir, "global.td")));

            GlobalData.ResearchPoint = 7;
            // One press on the damage text check turns ShowDamageText off, and the second session
            // reads it back as off.
            first.Do("press " + Ui + "Btn_Settings", "press " + Ui + "Settings/VBox/DamageText/Check");
            LevelData.SetState("1-1", LevelState.Passed);
            ResearchData.SetState("Laser", true);
            ProgressData.AddProgress("Levels", 2);
            // The points are set on the property directly, and Save writes global.td before the
            // session ends.
            GlobalData.Save();
        }
        using var second = new Play(dir);
        Assert.Equal(7, GlobalData.ResearchPoint);
        Assert.False(GlobalData.ShowDamageText);
        Assert.Equal(LevelState.Passed, LevelData.GetState("1-1"));
        // MG and Solar read true without being set here, so they come from the defaults, next to
        // the saved Laser. The second start also records a LastVersionCode of 9.
        Assert.True(ResearchData.GetState("Laser") && ResearchData.GetState("MG") && ResearchData.GetState("Solar"));
        Assert.Equal(2, ProgressData.GetProgress("Levels"));
        Assert.Equal(9, GlobalData.LastVersionCode);

        // A level's unit set keeps each of its units through its JSON.
        var set = new UnitSet();
        // The two units survive ToJson and FromJson with their prefab paths and positions, in
        // order.
        set.UnitList.Add(new UnitInfo(Scenes.UnitPath("MG"), new Vector2(64, -32)));
        set.UnitList.Add(new UnitInfo(Scenes.UnitPath("Solar"), new Vector2(-128, 96)));
        Assert.Equal(new[] { (Scenes.UnitPath("MG"), new Vector2(64, -32)), (Scenes.UnitPath("Solar"), new Vector2(-128, 96)) },
            UnitSet.FromJson(set.ToJson()).UnitList.Select(u => (u.PathToPrefab, u.Position)));
    }

    [Fact]
    public void EachMinuteOfPlayAddsToTotalTime()
    {
        using var play = new Play();
        // Trace: 119 timer ticks give 1 minute of total time, and the 120th tick makes it 2.
        for (int i = 0; i < 119; i++)
            GlobalData.timer.EmitSignal("timeout");
        Assert.Equal(1, ProgressData.GetProgress("TotalTimeMin"));
        GlobalData.timer.EmitSignal("timeout");
        Assert.Equal(2, ProgressData.GetProgress("TotalTimeMin"));
    }

    [Fact]
    public void TheSettingsPanelChangesAndSavesEachSetting()
    {
        using var play = new Play();
        var settings = Ui + "Settings/VBox/";
        play.Do("press " + Ui + "Btn_Settings");
        Assert.True(play.Get<SimpleControl>(Ui + "Settings").Visible);

        // Slider 30 sets music volume to 0.3, applied to audio bus 1 as Linear2Db(0.3) dB. Slider
        // 150 sets a camera chase speed of 1.5, shown as x1.5.
        play.Do("slide " + settings + "Music/HBox/Slider 30", "slide " + settings + "CamSpeed/HBox/Slider 150");
        Assert.Equal(0.3f, GlobalData.VolumeMusic, 3);
        Assert.Equal(GD.Linear2Db(0.3f), AudioServer.GetBusVolumeDb(1), 3);
        Assert.Equal(1.5f, GlobalData.CamChaseSpeed, 3);
        Assert.Equal("x1.5", play.Get<Label>(settings + "CamSpeed/HBox/Value").Text);

        // Each check press flips its setting: two settings turn on and the update log turns off.
        // All of them are written to global.td.
        play.Do("press " + settings + "BuildButtonPos/Check", "press " + settings + "ShadowOffset/Check", "press " + settings + "UpdateLog/Check");
        Assert.True(GlobalData.IsBuildButtonAtRightBottom && GlobalData.BuildShadowOffset);
        Assert.False(GlobalData.AutoShowUpdateLog);
        var saved = File.ReadAllText(Path.Combine(play.UserDir, "global.td"));
        Assert.Contains("VolumeMusic=0.3", saved);
        Assert.Contains("CamChaseSpeed=1.5", saved);
        Assert.Contains("IsBuildButtonAtRightBottom=true", saved);
        Assert.Contains("AutoShowUpdateLog=false", saved);

        // A slide that ends on the value it began with saves nothing.
        File.Delete(Path.Combine(play.UserDir, "global.td"));
        play.Do("slide " + settings + "CamSpeed/HBox/Slider 150");
        Assert.False(File.Exists(Path.Combine(play.UserDir, "global.td")));

        GlobalData.ResearchPoint = 30;
        LevelData.SetState("1-1", LevelState.Passed);
        ResearchData.SetState("Laser", true);
        // Clear resets research points, level states and research to their defaults, keeps MG
        // researched, and sets NewToGame to 0.
        play.Do("press " + settings + "Btn_Clear", "press " + settings + "Btn_Close");
        Assert.False(play.Get<SimpleControl>(Ui + "Settings").Visible);
        Assert.Equal(0, GlobalData.ResearchPoint);
        Assert.Equal(LevelState.Avaliable, LevelData.GetState("1-1"));
        Assert.False(ResearchData.GetState("Laser"));
        Assert.True(ResearchData.GetState("MG"));
        Assert.Equal(0, ProgressData.GetProgress("NewToGame"));
    }

    [Fact]
    public void TheVersionAndPolicyPanelsShowOnTheFirstStartOnly()
    {
        string dir;
        using (var first = new Play())
        {
            dir = first.UserDir;
            // On a first start both panels show, the version label reads V 1.8, and NewToGame is
            // 1.
            Assert.True(first.Get<VersionPanel>(Ui + "VersionPanel").Visible);
            Assert.True(first.Get<PolicyPanel>(Ui + "PolicyPanel").Visible);
            Assert.Equal("V 1.8", first.Get<Label>(Ui + "Version").Text);
            Assert.Equal(1, ProgressData.GetProgress("NewToGame"));
            // The update message's progress was added for a version before 9, then counted by its mark.
            Assert.True(first.Get<MessageMark>("PlanetSystem/UpdateMessage").Visible);
            Assert.Equal(0, ProgressData.GetProgress("Msg1-1"));
            // Both panels hide after a real-time delay, which a slow machine may give later than its frames.
            first.Do("press " + Ui + "PolicyPanel/Btn_Agree");
            Assert.True(first.Until(() => !first.Get<PolicyPanel>(Ui + "PolicyPanel").Visible, 5));
            Assert.True(first.Until(() => !first.Get<UIMask>(Ui + "UIMask").Visible, 5));
            // Levels progress is added before closing. On the second start the victory mark and
            // the UI mask show, while both first-start panels and the update mark stay hidden.
            ProgressData.AddProgress("Levels", 1);
        }
        using var second = new Play(dir);
        Assert.False(second.Get<VersionPanel>(Ui + "VersionPanel").Visible);
        Assert.False(second.Get<PolicyPanel>(Ui + "PolicyPanel").Visible);
        Assert.False(second.Get<MessageMark>("PlanetSystem/UpdateMessage").Visible);
        Assert.True(second.Get<MessageMark>("PlanetSystem/VictoryMessage").Visible);
        Assert.True(second.Get<UIMask>(Ui + "UIMask").Visible);
    }

    [Fact]
    public void TheMusicKeepsPlayingOnTheSameKeyAndFadesToANewOne()
    {
        using var play = new Play();
        // The music player may not exist at once, so the test waits up to 2 s for it before
        // reading its key.
        Assert.True(play.Until(() => play.Get<MusicPlayer>("MusicManager/Music") != null, 2));
        var map = play.Get<MusicPlayer>("MusicManager/Music");
        Assert.True(map.Playing);
        Assert.Equal("Map", map.Key);

        // Moving to Research keeps the same Map player playing, and the Research scene's own
        // player stays silent.
        play.Do("press " + Ui + "Btn_Research").Wait(0.5f);
        Assert.Equal("Research", play.Scene.Name);
        Assert.Same(map, play.Get<MusicPlayer>("MusicManager/Music"));
        Assert.False(play.Get<MusicPlayer>("Research/Music").Playing);

        // Changing to Level1 first fades the Map player below 0 dB. Then that player is freed and
        // replaced by a Battle player at 0 dB.
        play.Start.Tree.ChangeScene(Scenes.Level1);
        Assert.True(play.Until(() => map.VolumeDb < 0, 2));
        Assert.InRange(map.VolumeDb, -80, 0);
        MusicPlayer Current() => play.Get<Node>("MusicManager").GetChildren().OfType<MusicPlayer>().Last();
        // The switch runs on real-time delays and the volume on the tween's frames; either may come last.
        Assert.True(play.Until(() => Current().Key == "Battle" && !Godot.Object.IsInstanceValid(map) && Current().VolumeDb == 0, 5));
        var battle = Current();
        Assert.Equal("Battle", battle.Key);
        Assert.True(battle.Playing);
        Assert.False(Godot.Object.IsInstanceValid(map));
        Assert.Equal(0, battle.VolumeDb, 3);
    }
}
