/*
 * Moves its host unit toward TargetPosition each frame. Friction frac slows the velocity, accel
 * pushes toward the target while speed is under TargetSpeed, and then position and facing follow
 * the velocity. TargetSpeed is zero while paused, or after arrival when slowWhenArrived is set.
 * Player-team ships register with Game.Player while they are in the tree.
 */
using Godot;
using System.Collections.Generic;

public class Ship : Component2D<Unit>
{
    /// <summary>
    /// 加速度（像素/秒）
    /// </summary>
    [Export]
    public float accel = 200;
    /// <summary>
    /// 摩擦（像素/秒）
    /// </summary>
    [Export]
    public float frac = 100;
    [Export]
    public bool followPlayerInstruction = false;
    [Export]
    public bool slowWhenArrived = true;
    private List<Turret> turrets;
    private bool ableToMove = true;
    public Vector2 TargetPosition { get; set; }
    public float TargetSpeed { get; set; } = 0;

    private bool hasArrived = true;
    private bool paused = false;
    //AI
    private BTSelector moveTree;

    public override void _Ready()
    {
        turrets = Host.Turrets;
        // The team is set before the player check below, so ships with an Enemy sibling are never
        // registered as player ships.
        if (GetNodeOrNull<Enemy>("../Enemy") != null)
        {
            Host.team = Team.Enemy;
        }

        if(Game.Player!=null && Host.team==Team.Player)
        {
            Game.Player.AddShip(this);
        }
    }

    public override void _Process(float delta)
    {
        if (!Host.IsEnabled || !ableToMove)
        {
            return;
        }
        if ((hasArrived && slowWhenArrived) || paused)
        {
            TargetSpeed = 0;
        }
        else
        {
            TargetSpeed = Host.speed;
        }

        float velocity = frac * delta;
        Host.Velocity -= Host.Velocity.Normalized() * velocity;
        // Under speed 1 the velocity is zeroed; otherwise a friction step larger than the speed
        // would flip its direction.
        if (Host.Velocity.LengthSquared() < 1)
        {
            Host.Velocity = Vector2.Zero;
        }

        velocity = accel * delta;
        if (Host.Velocity.Length() < TargetSpeed)
        {
            Host.Velocity += velocity * (TargetPosition - Host.GlobalPosition).Normalized();
        }

        Host.GlobalPosition += Host.Velocity * delta;
        if (Host.Velocity != Vector2.Zero)
        {
            // This is the rotation that points the unit's up side along its motion, eased with
            // Host.rotateSpeed as the lerp weight.
            Host.Rotation = Mathf.LerpAngle(Host.Rotation, -Host.Velocity.AngleTo(Vector2.Up), Host.rotateSpeed);
        }

        if (!hasArrived)
        {
            // The ship counts as arrived once it is within the braking distance under friction, v²
            // / (2·frac): speed 100 and frac 100 give 50 pixels.
            hasArrived = (GlobalPosition - TargetPosition).Length() < Host.Velocity.LengthSquared() / (2 * frac);
        }
    }

    public override void _ExitTree()
    {
        if (Game.Player != null && Host.team == Team.Player)
        {
            Game.Player.RemoveShip(this);
        }
    }

    public void SetDestination(Vector2 pos)
    {
        TargetPosition = pos;
        hasArrived = false;
    }

    public bool IsArrived()
    {
        return hasArrived;
    }

    public void Pause()
    {
        if (!paused)
        {
            paused = true;
        }
    }

    public void Go()
    {
        if (paused)
        {
            paused = false;
        }
    }

    public bool IsAbleToMove()
    {
        return ableToMove;
    }
}
