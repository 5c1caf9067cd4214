using Godot;

public class VersionCodeLabel : Label {
    public override void _Ready() {
        Text = "V 1.8";
    }
}
