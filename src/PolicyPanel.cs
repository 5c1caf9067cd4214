/*
 * Appears only while the NewToGame progress is zero, then adds 1 to it so later runs skip the
 * panel.
 */
using Godot;

public class PolicyPanel : ShowableUI {
    const string KEY_NEW_TO_GAME = "NewToGame";

    public override void _Ready() {
        base._Ready();
        if(ProgressData.GetProgress(KEY_NEW_TO_GAME) == 0) {
            Appear();
            ProgressData.AddProgress(KEY_NEW_TO_GAME, 1);
        }
    }
}
