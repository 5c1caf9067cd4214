/*
 * Plays level 1-1 through its waves, the boss wave, victory, defeat and pause, and plays the
 * endless level 1-2. Tests press the skip button to start a wave early, collect enemies with
 * Enemies, and kill them with large TakeDamage calls. They then read the wave label, the boss bar
 * and the game over panel. ClearWave is internal so that other tests can advance a level wave by
 * wave. Winning also checks that the level and global save files are written in the session's user
 * directory.
 */
using System.Linq;
using Godot;
using Xunit;

/// <summary>Playing a level: waves, the boss bar, winning and losing, pausing.</summary>
public class LevelTests
{
    private const string Ui = "Level/GameUI/";

    /// <summary>
    /// Returns enemy units that are not buildings. The list is read fresh on each call, so
    /// destroyed units drop out of it.
    /// </summary>
    public static Unit[] Enemies(Play play) =>
        play.Get<Node>("Level/HTileMap").GetChildren().OfType<Unit>().Where(u => u.team == Team.Enemy && !u.IsBuilding).ToArray();

    /// <summary>Starts the current wave at once, lets it spawn and destroys it.</summary>
    internal static void ClearWave(Play play)
    {
        // Kills only after three things hold: the spawner reports Spawned, at least one enemy
        // exists, and no pack is still spawning. Killing earlier would miss enemies that spawn
        // later and leave the wave running.
        play.Do("press " + Ui + "Btn_Skip");
        var spawner = Game.EnemySpawner;
        Assert.True(play.Until(() => spawner.State == EnemySpawnerState.Spawned && Enemies(play).Length > 0 && !spawner.GetChildren().OfType<EnemyPack>().Any(p => p.IsSpawning), 5));
        foreach (var u in Enemies(play))
            u.TakeDamage(100000, 0, DamageType.Laser);
        // The short wait lets the level handle the deaths before the caller goes on.
        play.Wait(0.05f);
    }

    private static string WaveText(Play play) => play.Get<Label>(Ui + "WaveText").Text;

    [Fact]
    public void WavesCountDownWarnSpawnAndCountTheirEnemies()
    {
        using var play = new Play().EnterLevel();
        // The countdown starts at 10 and reads 9 after just over one second.
        Assert.Equal("下一波： 10", WaveText(play));
        play.Wait(1.05f);
        Assert.Equal("下一波： 9", WaveText(play));

        var warner = play.Get<Warner>("Level/Warner");
        // The warner puts a WarnerNode on each of the wave's 3 summon positions, plus 3 other
        // sprites.
        var next = Game.EnemySpawner.GetNextSummonPositions();
        Assert.Equal(3, next.Count);
        Assert.Equal(next, warner.GetChildren().OfType<WarnerNode>().Select(p => p.Position));
        Assert.Equal(3, warner.GetChildren().OfType<Sprite>().Count(s => !(s is WarnerNode)));

        // Trace after skipping: at 0.3 s one enemy has spawned and the WarnerNodes are gone. By
        // 0.7 s all 3 enemies are in and the other warner sprites are gone too.
        play.Do("press " + Ui + "Btn_Skip").Wait(0.3f);
        Assert.Single(Enemies(play));
        Assert.Empty(warner.GetChildren().OfType<WarnerNode>());
        play.Wait(0.4f);
        Assert.Equal(3, Enemies(play).Length);
        Assert.Empty(warner.GetChildren().OfType<Sprite>());
        Assert.Equal("第 1 波   剩余敌人： 3", WaveText(play));

        var enemies = Enemies(play);
        enemies[0].TakeDamage(1000, 0, DamageType.Laser);
        // A second TakeDamage on the dead enemy returns false, and the remaining count drops by
        // only one.
        Assert.False(enemies[0].TakeDamage(1000, 0, DamageType.Laser));
        Assert.Equal("第 1 波   剩余敌人： 2", WaveText(play));
        enemies[1].TakeDamage(1000, 0, DamageType.Laser);
        enemies[2].TakeDamage(1000, 0, DamageType.Laser);
        // Killing the last enemy puts the label straight back to the 10 s countdown. One frame
        // later the next wave's 4 WarnerNodes appear.
        Assert.Equal("下一波： 10", WaveText(play));
        play.Wait(0.05f);
        Assert.Equal(4, warner.GetChildren().OfType<WarnerNode>().Count());

        // The first enemy of a pack destroyed before the rest spawn leaves the wave in combat.
        play.Do("press " + Ui + "Btn_Skip");
        // After that early kill, another skip and one second leave 3 enemies on the map. Clearing
        // them brings the 15 s countdown to the boss wave.
        Assert.True(play.Until(() => Enemies(play).Length == 1, 1));
        Enemies(play)[0].TakeDamage(1000, 0, DamageType.Laser);
        play.Do("press " + Ui + "Btn_Skip").Wait(1);
        Assert.Equal(3, Enemies(play).Length);
        foreach (var u in Enemies(play))
            u.TakeDamage(100000, 0, DamageType.Laser);
        Assert.Equal("Boss波次： 15", WaveText(play));
    }

    [Fact]
    public void TheBossBarFollowsTheBossAndClearingTheLastWaveWins()
    {
        using var play = new Play().EnterLevel();
        // Two cleared waves make the next wave the boss wave, and the bar stays hidden until the
        // boss spawns.
        ClearWave(play);
        ClearWave(play);
        var bar = play.Get<BossBar>(Ui + "BossBar");
        Assert.False(bar.Visible);
        play.Do("press " + Ui + "Btn_Skip").Wait(0.3f);
        Assert.True(bar.Visible);
        var boss = Enemies(play).Single();
        // The bar is read one second after 300 damage, and by then it sits between 49.9 and 50.2.
        boss.TakeDamage(300, 0, DamageType.Laser);
        play.Wait(1);
        Assert.InRange(bar.Value, 49.9, 50.2);

        // Killing the boss of the last wave wins at once. The bar hides, 1-1 becomes Passed, 1-2
        // becomes Available, progress and 20 research points are granted, and both save files are
        // written before the panel shows.
        boss.TakeDamage(1000, 0, DamageType.Laser);
        Assert.False(bar.Visible);
        Assert.Equal(LevelState.Passed, LevelData.GetState("1-1"));
        Assert.Equal(LevelState.Avaliable, LevelData.GetState("1-2"));
        Assert.Equal(1, ProgressData.GetProgress("Levels"));
        Assert.Equal(1, ProgressData.GetProgress("1-1"));
        Assert.Equal(20, GlobalData.ResearchPoint);
        Assert.Contains("\"1-1\":2", System.IO.File.ReadAllText(System.IO.Path.Combine(play.UserDir, "levels.td")));
        Assert.Contains("Money=20", System.IO.File.ReadAllText(System.IO.Path.Combine(play.UserDir, "global.td")));

        // The game over panel is shown by 0.6 s, and after a win its restart button is hidden.
        play.Wait(0.6f);
        var over = play.Get<GameOverPanel>("Level/GameOverPanel");
        Assert.True(over.Visible);
        Assert.Equal("胜利", play.Get<Label>("Level/GameOverPanel/Text").Text);
        Assert.Equal("有新的科技可以研究！", play.Get<Label>("Level/GameOverPanel/Hint").Text);
        Assert.False(play.Get<TextureButton>("Level/GameOverPanel/Btn_Restart").Visible);
        // The scene is still Level 0.5 s after the press and is Research after a further 0.5 s, so
        // the change is delayed.
        play.Do("press Level/GameOverPanel/Btn_Research").Wait(0.5f);
        Assert.Equal("Level", play.Scene.Name);
        play.Wait(0.5f);
        Assert.Equal("Research", play.Scene.Name);
    }

    [Fact]
    public void LosingTheBaseLosesAndTheButtonsLeaveTheLevel()
    {
        using var play = new Play().EnterLevel();
        // Destroying the base ends the game with the defeat text and a visible restart button, and
        // 1-1 stays Available.
        Base.Unit.TakeDamage(100000, 0, DamageType.Laser);
        play.Wait(0.6f);
        Assert.True(Game.Instance.IsEnded);
        Assert.Equal("失败", play.Get<Label>("Level/GameOverPanel/Text").Text);
        Assert.Equal("多建造一些炮塔吧", play.Get<Label>("Level/GameOverPanel/Hint").Text);
        Assert.True(play.Get<TextureButton>("Level/GameOverPanel/Btn_Restart").Visible);
        Assert.Equal(LevelState.Avaliable, LevelData.GetState("1-1"));

        var old = play.Scene;
        // Restart loads a new instance of the Level1 scene, with IsEnded reset.
        play.Do("press Level/GameOverPanel/Btn_Restart").Wait(1);
        Assert.NotSame(old, play.Scene);
        Assert.Equal(Scenes.Level1, play.Scene.Filename);
        Assert.False(Game.Instance.IsEnded);

        Base.Unit.TakeDamage(100000, 0, DamageType.Laser);
        // The menu button on the defeat panel leads back to PlanetSystem.
        play.Wait(0.1f).Do("press Level/GameOverPanel/Btn_Menu").Wait(1);
        Assert.Equal("PlanetSystem", play.Scene.Name);
    }

    [Fact]
    public void ThePauseButtonPausesUntilThePanelIsTapped()
    {
        using var play = new Play().EnterLevel();
        // While paused, the panel is fully opaque after 0.3 s and the countdown stays at 10.
        // Tapping the panel unpauses, and a second later the countdown reads 9.
        play.Do("press " + Ui + "Btn_Pause").Wait(0.3f);
        var panel = play.Get<PausePanel>("Level/PausePanel");
        Assert.True(play.Start.Tree.Paused && panel.Visible);
        Assert.Equal(1, panel.Modulate.a, 3);
        Assert.Equal("下一波： 10", WaveText(play));

        play.Do("press Level/PausePanel").Wait(0.3f);
        Assert.False(play.Start.Tree.Paused || panel.Visible);
        play.Wait(1);
        Assert.Equal("下一波： 9", WaveText(play));

        // In build mode the tree stays paused.
        play.Do("press " + Ui + "Btn_Pause", "press " + Ui + "Btn_BuildMode", "press Level/PausePanel").Wait(0.3f);
        Assert.False(panel.Visible);
        Assert.True(play.Start.Tree.Paused);
    }

    [Fact]
    public void TheEndlessLevelKeepsAddingWavesWithABossEveryFifth()
    {
        using var play = new Play();
        LevelData.SetState("1-1", LevelState.Passed);
        play.Start.Tree.ReloadCurrentScene();
        play.Wait(0.1f).EnterLevel("1-2");

        // Returns the counts array of the pack at a given wave index, with one entry per enemy
        // kind.
        int[] Counts(int wave) => Game.EnemySpawner.GetChildren().OfType<EnemyPack>().ElementAt(wave).counts.ToArray();
        // Level 1-2 starts with 5 packs and a 20 s countdown. Wave 0 holds 3, 1, 0, 1, 0, and wave
        // 1 adds one to the first kind. Index 4 is the boss pack, with a single unit of the last
        // kind.
        Assert.Equal(5, Game.EnemySpawner.GetChildren().OfType<EnemyPack>().Count());
        Assert.Equal(new[] { 3, 1, 0, 1, 0 }, Counts(0));
        Assert.Equal(new[] { 4, 1, 0, 1, 0 }, Counts(1));
        Assert.Equal(new[] { 0, 0, 0, 0, 1 }, Counts(4));
        Assert.Equal("下一波： 20", WaveText(play));

        // Clearing the first 4 waves appends 5 more packs, 10 in all. Index 5 reaches 8, 3, 1, 2,
        // 0, and index 9 is again a boss pack, now with 2 of the last kind.
        for (int wave = 0; wave < 4; wave++)
            ClearWave(play);
        Assert.Equal("Boss波次： 10", WaveText(play));
        var packs = Game.EnemySpawner.GetChildren().OfType<EnemyPack>().ToArray();
        Assert.Equal(10, packs.Length);
        Assert.Equal(new[] { 8, 3, 1, 2, 0 }, Counts(5));
        Assert.True(packs[9].IsBoss && !packs[8].IsBoss);
        Assert.Equal(new[] { 0, 0, 0, 0, 2 }, Counts(9));

        // Skipping into the boss wave shows the bar, and the label reads wave 5 with 1 enemy left.
        play.Do("press " + Ui + "Btn_Skip").Wait(0.5f);
        Assert.True(play.Get<BossBar>(Ui + "BossBar").Visible);
        Assert.Equal("第 5 波   剩余敌人： 1", WaveText(play));
    }
}
