/*
 * Shows a tip for each finished challenge, draining the queue on ready and whenever ChallengeData
 * notifies.
 */
using Godot;

public class ChallengeTipper : Node {
    public override void _Ready() {
        ShowAchievements();
        ChallengeData.Listen(this, nameof(ShowAchievements));
    }

    /// <summary>
    /// Defaulted parameters let _Ready call it without arguments.
    /// </summary>
    private void ShowAchievements(string key = "", Challenge val = null) {
        while(ChallengeData.FinishedQueue.Count > 0) {
            TipPanel.MakeText("成就 [" + ChallengeData.FinishedQueue.Dequeue() + "] 已达成！");
        }
    }
}
