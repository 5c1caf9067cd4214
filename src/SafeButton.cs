/*
 * Emits OnClicked for a touch that lifts within 10 pixels of where it was pressed, so drags don't
 * count.
 */
using Godot;

public class SafeButton : TextureButton {
    [Signal]
    public delegate void OnClicked();
    private Vector2 tempPos;

    public override void _GuiInput(InputEvent @event) {
        if(@event is InputEventScreenTouch touch) {
            if(touch.Pressed) {
                tempPos = touch.Position;
            }
            else if((touch.Position - tempPos).LengthSquared() <= 100 && Visible) {
                EmitSignal(nameof(OnClicked));
            }
        }
    }
}
