/*
 * Shows or hides this control through two named methods.
 */
using Godot;

public class SimpleControl : Godot.Control
{
    public void Appear()
    {
        Visible = true;
    }
    public void Disappear()
    {
        Visible = false;
    }
}
