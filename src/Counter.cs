/*
 * Shows a number that eases toward the last value passed to OnCountChanged.
 */
using Godot;

public class Counter : Label {
    [Export]
    public bool snapToInt;

    private float targetCount;
    private float count;

    public override void _Process(float delta) {
        if(targetCount != count) {
            // Each frame closes 10% of the gap, so 0 toward 10 goes 1, 1.9, 2.71; once within 0.1
            // it snaps to the target and stops changing.
            count = Mathf.Lerp(count, targetCount, 0.1f);
            if(Mathf.IsEqualApprox(count, targetCount, 0.1f)) {
                count = targetCount;
            }
        }

        Text = $"{(snapToInt? Mathf.RoundToInt(count) : count)}";
    }

    public void OnCountChanged(int c) {
        targetCount = c;
    }
}
