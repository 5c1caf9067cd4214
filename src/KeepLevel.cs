/*
 * Zeroes global rotation each frame so the node stays upright.
 */
using Godot;

public class KeepLevel : Node2D
{
    public override void _Process(float delta)
    {
        this.GlobalRotation = 0;
    }
}
