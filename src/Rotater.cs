/*
 * Turns a sprite each frame according to type. Idle eases toward a new random angle every interval
 * seconds. Rotate spins at interval radians per second. AssemblePoint faces the player's assemble
 * point.
 */
using Godot;

public class Rotater : Sprite
{
    [Export]
    public RotateType type;
    [Export]
    public float interval;
    private float cd = 0;
    private float targetRotation;
    public override void _Process(float delta)
    {
        switch (type)
        {
            case RotateType.Idle:
                cd += delta;
                if (cd > interval)
                {
                    cd = 0;
                    targetRotation = (GD.Randf() - 0.5f) * 360;
                }
                break;
            case RotateType.Rotate:
                GlobalRotation += interval * delta;
                // Returns so the easing below does not pull the spin back.
                return;
            case RotateType.AssemblePoint:
                if (!Game.IsValid())
                {
                    return;
                }
                // This is the rotation that turns the sprite's up direction toward the assemble
                // point.
                targetRotation = -(Game.Player.GetAssemblePoint() - GlobalPosition).AngleTo(Vector2.Up);
                break;
            default:
                break;
        }
        GlobalRotation = Mathf.LerpAngle(GlobalRotation, targetRotation, 0.1f);
    }
}
