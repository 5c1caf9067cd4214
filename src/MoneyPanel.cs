/*
 * Shows research points, closing 20% of the gap to GlobalData.ResearchPoint each frame and
 * rounding.
 */
using Godot;

public class MoneyPanel : Label {
    private float value;
    public override void _Process(float delta) {
        value = Mathf.Lerp(value, GlobalData.ResearchPoint, 0.2f);
        Text = $"研究点：{Mathf.RoundToInt(value)}";
    }
}
