/*
 * Shows its tip as soon as it is ready, subject to the once rule in Tipper.
 */
using Godot;

public class NormalTipper : Tipper {
    public override void _Ready() {
        Tip();
    }
}
