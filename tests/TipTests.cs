/*
 * Drives the game through the Play harness to check that in-level tips appear one at a time in
 * queue order and are recorded in tipper.td, and that challenges unlock from progress counters,
 * are saved to challenge.td and raise a tip. Each test runs a first session, keeps its user
 * directory, then opens a second Play on that directory to check that the saved state is read
 * back.
 */
using System.Linq;
using Godot;
using Xunit;
using File = System.IO.File;
using Path = System.IO.Path;

/// <summary>Tips and achievements.</summary>
public class TipTests
{
    [Fact]
    public void TippersQueueTheirTipsAndATipMarkedOnceShowsOnce()
    {
        string dir;
        using (var play = new Play().EnterLevel())
        {
            dir = play.UserDir;
            var text = play.Get<Label>("Level/GameUI/TipPanel/H/Text");
            Assert.Equal("敌人将从四面八方来袭", text.Text);
            Game.Player.AddCredit(100);
            // The credit tip does not replace the tip already showing; it waits in the queue
            // behind it.
            Assert.Equal("敌人将从四面八方来袭", text.Text);
            Assert.True(play.Until(() => text.Text == "资源充足时多建造炮塔", 5));
            Assert.True(play.Until(() => text.Text == "可以点击跳过按钮提前开始下一波", 5));
            ProgressData.AddProgress("MG", 1);
            Assert.True(play.Until(() => text.Text == "点击炮塔可以查看信息和升级", 5));
            // The file holds one flag for each tip already shown, in the order they were shown.
            Assert.Equal("{\"welcome\":true,\"credit\":true,\"skip\":true,\"firstMG\":true}", File.ReadAllText(Path.Combine(dir, "tipper.td")).Trim());
        }
        // Reusing dir makes the new session load the saved flags, so the already-marked credit tip
        // is not shown again and the label stays empty.
        using var again = new Play(dir).EnterLevel();
        Game.Player.AddCredit(100);
        again.Wait(0.5f);
        Assert.Equal("", again.Get<Label>("Level/GameUI/TipPanel/H/Text").Text);
    }

    [Fact]
    public void AchievementsAreReachedSavedTippedAndListed()
    {
        string dir;
        using (var play = new Play())
        {
            dir = play.UserDir;
            play.Do("press PlanetSystem/UI/Btn_Challenges").Wait(0.5f);
            var entries = play.Get<Node>("Challenges/List").GetChildren().OfType<ChallengeEntry>().ToArray();
            Assert.Equal(new[] { "FirstWin", "Veteran", "Gunner", "Devoted" }, entries.Select(e => e.challengeKey));
            Assert.All(entries, e => Assert.Equal("未解锁", e.GetNode<Label>("HBox/VBox/Title").Text));
            Assert.Equal("通过一关", entries[0].GetNode<Label>("HBox/VBox/Desc").Text);

            ProgressData.AddProgress("Levels", 1);
            // One cleared level is enough for FirstWin, and the open entry's title, description
            // and icon update at once without reopening the list.
            Assert.Equal("初战告捷", entries[0].GetNode<Label>("HBox/VBox/Title").Text);
            Assert.Equal("通过任意一关", entries[0].GetNode<Label>("HBox/VBox/Desc").Text);
            Assert.Same(Scenes.Tex("Res"), entries[0].GetNode<TextureRect>("HBox/Icon").Texture);
            Assert.Equal("未解锁", entries[1].GetNode<Label>("HBox/VBox/Title").Text);
            Assert.Contains("\"FirstWin\":true", File.ReadAllText(Path.Combine(dir, "challenge.td")));

            play.Do("press Challenges/Back").Wait(0.5f);
            Assert.Equal("成就 [初战告捷] 已达成！", play.Get<Label>("PlanetSystem/UI/TipPanel/H/Text").Text);
            // Gunner needs 10 MG progress in total: 9 leaves it locked, and the 10th unlocks it.
            ProgressData.AddProgress("MG", 9);
            Assert.False(ChallengeData.GetState("Gunner"));
            ProgressData.AddProgress("MG", 1);
            Assert.True(ChallengeData.GetState("Gunner"));
        }
        using var again = new Play(dir);
        // Both states are read from challenge.td in the reused directory, while Veteran, never
        // reached, stays false.
        Assert.True(ChallengeData.GetState("FirstWin") && ChallengeData.GetState("Gunner"));
        Assert.False(ChallengeData.GetState("Veteran"));
    }
}
