/*
 * Tracks units of one team that overlap a circular area and signals when they enter or leave. The
 * radius comes from Range. Enable and Disable toggle the collision shape.
 */
using Godot;
using System;
using System.Collections.Generic;

// 范围检测器
public class Detector : Area2D
{
    [Signal]
    public delegate void OnUnitEnter(Unit u);

    [Signal]
    public delegate void OnUnitLeave(Unit u);

    private CollisionShape2D col;
    private CircleShape2D shape;
    private float range;
    public float Range
    {
        get { return range; }
        set
        {
            range = value;
            // Writes straight to the shape, so Range must be set after _Ready has created it.
            shape.Radius = range;
        }
    }

    // 检测器识别的目标
    [Export]
    public Team targetTeam;

    public List<Unit> Units { get; private set; } = new List<Unit>();

    // 启用禁用
    public bool IsEnabled { get; private set; } = true;

    public override void _Ready()
    {
        col = GetNode<CollisionShape2D>("Col");
        // Each detector gets its own CircleShape2D, so radii are not shared.
        shape = new CircleShape2D();
        col.Shape = shape;

        Connect("area_entered", this, nameof(OnAreaEnter));
        Connect("area_exited", this, nameof(OnAreaLeave));
    }

    private void OnAreaEnter(Area2D area)
    {
        // Only units of targetTeam are recorded.
        if (area is Unit unit && unit.team == targetTeam)
        {
            Units.Add(unit);
            EmitSignal(nameof(OnUnitEnter), unit);
        }
    }

    private void OnAreaLeave(Area2D area)
    {
        if (area is Unit unit)
        {
            // The Contains check filters out units that were never recorded, for example those of
            // other teams.
            if (Units.Contains(unit))
            {
                Units.Remove(unit);
                EmitSignal(nameof(OnUnitLeave), unit);
            }
        }
    }

    public List<Unit> GetUnits()
    {
        for (int i = 0; i < Units.Count; i++)
        {
            var unit = Units[i];
            // Freed units are pruned. i-- keeps the index on the element that shifted into the
            // slot.
            if (!IsInstanceValid(unit))
            {
                Units.RemoveAt(i);
                i--;
            }
        }

        return Units;
    }

    // 启用
    public void Enable()
    {
        IsEnabled = true;
        col.Disabled = false;
    }

    // 禁用
    public void Disable()
    {
        IsEnabled = false;
        col.Disabled = true;
    }


}
