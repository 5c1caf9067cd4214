/*
 * Shows the game's version name from GlobalData.
 */
using Godot;

public class VersionCodeLabel : Label {
    public override void _Ready() {
        Text = GlobalData.VERSION_NAME;
    }
}
