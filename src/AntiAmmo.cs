/*
 * Drains HP from an Ammo fired by another team's turret while it sits inside a circular range,
 * then waits out a cooldown before the next one. Area signals call FindTarget, which stores the
 * chosen Ammo and its Area2D in target and targetArea. _Process reads that pair each frame to deal
 * damage and stretch the beam line, and sets timer after a kill.
 */
using Godot;
using System;
using System.Collections.Generic;

public class AntiAmmo : RangedUnitComponent {
    [Export]
    private float damage;
    [Export]
    private float range;
    [Export]
    private float cd;
    private Line2D line;

    private Area2D area;
    private CollisionShape2D shape;

    private Ammo target;
    private Area2D targetArea;

    private float timer;

    public override void _Ready() {
        base._Ready();
        line = GetNode<Line2D>("Line");
        area = GetNode<Area2D>("Range");
        shape = GetNode<CollisionShape2D>("Range/Col");
        rangeLine = GetNode<CircleLine>("RangeLine");

        line.Points = new Vector2[2] { Vector2.Zero, Vector2.Zero };
        // Range is scaled by 64 for both the drawn circle and the collision radius, so range 3
        // gives 192 for each.
        rangeLine.SetRange(range * 64);
        rangeLine.Modulate = Colors.Transparent;
        (shape.Shape as CircleShape2D).Radius = range * 64;

        area.Connect("area_entered", this, nameof(OnTargetIn));
        area.Connect("area_exited", this, nameof(OnTargetOut));
    }

    public override void _Process(float delta) {
        if(!IsEnabled)
            return;

        // During cooldown the method returns before dealing damage, so the beam end stays at zero,
        // where it was reset after the kill.
        if(timer > 0) {
            timer -= delta;
            return;
        }

        if(IsInstanceValid(target)) {
            // Damage is per second: damage 10 at delta 0.016 removes 0.16 HP this frame.
            target.HP -= damage * delta;

            line.SetPointPosition(1, ToLocal(target.GlobalPosition));
            // A kill starts the cooldown and searches for the next target at once, hiding the beam
            // until cooldown ends.
            if(!target.IsAlive) {
                timer = cd;
                FindTarget();
                line.SetPointPosition(1, Vector2.Zero);
            }
        }
        else {
            line.SetPointPosition(1, Vector2.Zero);
        }
    }

    private void OnTargetIn(Area2D a) {
        // A new arrival only triggers a search when there is no live target, so an existing lock
        // is kept.
        if(!IsInstanceValid(target)) {
            FindTarget();
        }
    }

    private void OnTargetOut(Area2D a) {
        // Only the locked target's own area leaving forces a new search.
        if(a == targetArea) {
            FindTarget();
        }
    }

    private void FindTarget() {
        target = null;
        targetArea = null;

        // Takes the first overlapping area whose parent is a hostile Ammo; if none matches, both
        // fields stay null.
        foreach(Area2D o in area.GetOverlappingAreas()) {
            Ammo ammo = o.GetNodeOrNull<Ammo>("..");
            if(ammo != null && ammo.Turret.Host.team != Host.team) {
                target = ammo;
                targetArea = o;
                return;
            }
        }
    }

    public override List<InfoEntryContent> GetDatas() {
        return new List<InfoEntryContent>() {
                    new InfoEntryContent("拦截激光", null, Icons.AntiAmmo, 32),
                    new InfoEntryContent("强度", damage, null, 48),
                    new InfoEntryContent("冷却时间", cd, null, 48),
                    new InfoEntryContent("范围", range.ToString() + "格", null, 48)
                };
    }
}
