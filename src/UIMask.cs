using Godot;

/// <summary>
/// Starts fully shown and opaque whatever the scene settings are, then fades out if disappearOnInit
/// is set.
/// </summary>
public class UIMask : ShowableUI {

    [Export]
    private bool disappearOnInit = true;

    public override void _Ready() {
        base._Ready();
        Visible = true;
        // Disappear returns early unless isShowing is true, so it is forced here.
        isShowing = true;
        Modulate = Colors.White;

        if(disappearOnInit) {
            Disappear(delay);
        }
    }
}
