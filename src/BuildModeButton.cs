/*
 * Copies the button's pressed state into both of Game's build-mode flags on every press.
 */
using Godot;

public class BuildModeButton : TextureButton
{
    public override void _Ready()
    {
        Connect("pressed", this, nameof(OnPressed));
    }

    private void OnPressed()
    {
        Game.Instance.BuildModeToggled = Pressed;
        Game.Instance.IsBuildMode = Pressed;
    }
}
