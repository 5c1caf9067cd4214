/*
 * Gives two ways to block the button: Unclickable lets mouse input pass through, while Disable
 * keeps receiving input but in the disabled state.
 */
using Godot;

public class ControllableButton : TextureButton {

    public void Clickable() {
        MouseFilter = MouseFilterEnum.Stop;
    }

    public void Unclickable() {
        MouseFilter = MouseFilterEnum.Ignore;
    }

    public void Enable() {
        Disabled = false;
    }

    public void Disable() {
        Disabled = true;
    }
}
