/*
 * Tips after waitTime seconds, or 0.1 when unset, using a timer that keeps running while the tree
 * is paused.
 */
using Godot;

public class TimeTipper : Tipper {
    [Export]
    private float waitTime;

    public override void _Ready() {
        GetTree().CreateTimer(waitTime == 0? 0.1f : waitTime, true).Connect("timeout", this, nameof(Tip));
    }
}
