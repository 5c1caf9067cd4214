/*
 * Drives an enemy ship with one of four behaviours chosen by type, run each frame by _Process.
 * Default pauses the ship while its unit reports AllHasTarget and lets it go otherwise. Assult
 * heads for the origin when there is no target; otherwise it picks a random point near the first
 * target and reports RUNNING until it arrives. Support circles the first other enemy and releases
 * its own unit when none is left. Surround steers around a circle of radius arguments[0] about the
 * origin.
 */
using System;
using Godot;

public class Enemy:Component2D<Ship>
{
    [Export]
    public EnemyAIType type;
    /// <summary>
    /// 参数
    /// </summary>
    [Export]
    public Godot.Collections.Array<float> arguments;

    private Unit unit;
    private BTSelector normalTree;
    private BTSelector assultTree;
    private BTSelector supportTree;

    private bool hasTargetFlag;
    public override void _Ready()
    {
        unit = Host.Host;
        // Starts toward a point at most 80 pixels from the origin in the spawn direction: spawned
        // at (400, 300), length 500, it heads for (64, 48).
        Host.SetDestination(Vector2.Zero + GlobalPosition.LimitLength(80));
        normalTree = new BTSelector(
            new BTLeaf((node, delta) =>
            {
                if (unit.AllHasTarget())
                {
                    Host.Pause();
                    return BTState.YES;
                }
                else
                {
                    return BTState.NO;
                }
            }),
            new BTLeaf((node, delta) =>
            {
                Host.Go();
                return BTState.YES;
            })
        );
        assultTree = new BTSelector(
            new BTLeaf((node, delta) =>
            {
                if (!unit.HasTarget())
                {
                    Host.SetDestination(Vector2.Zero);
                    return BTState.YES;
                }
                return BTState.NO;
            }),
            new BTSequence(
            new BTLeaf((node, delta) =>
            {
                // With arguments[0] = 100 the offset is 100 to 150 pixels. The direction is turned
                // by a random full angle, so it ends up random.
                float distance = arguments[0] * (GD.Randf() * 0.5f + 1);
                Vector2 targetPosition = unit.GetFirstTarget().Position;
                Host.SetDestination(targetPosition + distance * (targetPosition - GlobalPosition).Normalized().Rotated(Mathf.Pi * 2 * GD.Randf()));
                return BTState.YES;
            }),
            new BTLeaf((n, d) =>
            {
                if (Host.IsArrived())
                {
                    return BTState.YES;
                }
                else
                {
                    return BTState.RUNNING;
                }
            })));

        supportTree = new BTSelector(
            new BTSequence(
            new BTLeaf((n, d) =>
            {
                var list = EnemyManager.GetAll();
                list.Remove(unit);
                return BTUtils.GetState(list.Count != 0);
            }),
            new BTLeaf((n, d) =>
            {
                BTLeaf self = n as BTLeaf;
                float rot = self.Get<float>("rot");
                // arguments[0] is the orbit step in turns per tick and arguments[1] the orbit
                // radius, around the first other enemy in the list.
                rot += Mathf.Pi * 2 * arguments[0];
                Vector2 originPos = EnemyManager.GetAll().Find(e => e != unit).GlobalPosition;
                // Up is negative y, so a rising rot moves the point counterclockwise on screen.
                // rot persists on the leaf between runs through Get and Set.
                originPos += Vector2.Right * Mathf.Cos(rot) * arguments[1] + Vector2.Up * Mathf.Sin(rot) * arguments[1];
                Host.SetDestination(originPos);
                self.Set("rot", rot);
                return BTState.YES;
            })),
            new BTLeaf((n, d) =>
            {
                unit.Release();
                return BTState.YES;
            })
            );
    }

    public override void _Process(float delta)
    {
        switch (type)
        {
            case EnemyAIType.Default:
                normalTree.Run(delta);
                break;
            case EnemyAIType.Assult:
                assultTree.Run(delta);
                break;
            case EnemyAIType.Support:
                supportTree.Run(delta);
                break;
            case EnemyAIType.Surround:
                // Outside the radius it aims at the origin. Inside, it aims at the point on the
                // circle speed / radius radians ahead of its own direction, so arguments[0] = 300
                // and speed 60 give 0.2 radians. It writes TargetPosition directly, leaving
                // hasArrived as it was.
                if (GlobalPosition.Length() > arguments[0])
                {
                    Host.TargetPosition = Vector2.Zero;
                }
                else
                {
                    Host.TargetPosition = (GlobalPosition.Normalized() * arguments[0]).Rotated(Host.Host.speed / arguments[0]);
                }
                break;
        }
    }
}
