/*
 * Every cd seconds, adds a buff scene to each unit inside a circular area and starts any child
 * effects. Area enter and exit signals keep the targets list, filtered by team, and the Timer's
 * timeout walks that list. Enable and Disable pause or resume the same timer. GetDatas builds
 * display rows from a temporary instance of the buff scene.
 */
using Godot;
using System;
using System.Collections.Generic;

public class AreaBuffGiver : RangedUnitComponent {
    [Export]
    public bool isBuff = true;
    [Export]
    public string buffId;
    [Export]
    public PackedScene buff;
    [Export]
    public float range;
    [Export]
    public float cd;

    private List<Unit> targets = new List<Unit>();
    private List<IEffect> effects = new List<IEffect>();

    private Area2D area;
    private CollisionShape2D shape;
    private Timer timer;

    public override void _Ready() {
        base._Ready();
        area = GetNode<Area2D>("Area");
        shape = GetNode<CollisionShape2D>("Area/Col");
        rangeLine = GetNode<CircleLine>("Circle");
        timer = GetNode<Timer>("Timer");

        // The first application comes cd seconds after ready, not at once.
        timer.Start(cd);
        timer.Connect("timeout", this, nameof(Timeout));

        (shape.Shape as CircleShape2D).Radius = 64 * range;
        rangeLine.SetRange(range * 64);
        rangeLine.Disappear();

        // Child nodes implementing IEffect are collected once here and started on each timeout.
        foreach(object child in GetChildren()) {
            if(child is IEffect e) {
                effects.Add(e);
            }
        }

        area.Connect("area_entered", this, nameof(OnTargetIn));
        area.Connect("area_exited", this, nameof(OnTargetOut));
    }

    private void Timeout() {
        // Drops units freed since they entered; decrementing i makes the loop recheck the index
        // that the next element moved into.
        for(int i = 0; i < targets.Count; i++) {
            if(!IsInstanceValid(targets[i])) {
                targets.RemoveAt(i);
                i--;
            }
        }

        foreach(Unit u in targets) {
            u.AddBuff(buff, buffId);
        }

        foreach(IEffect e in effects) {
            e.Start();
        }
    }

    private void OnTargetIn(Area2D area) {
        // The comparison reads as (u.team == Host.team) == isBuff: with isBuff true only same-team
        // units are added, with false only other-team units; the host itself is always skipped.
        if(area is Unit u && u != Host && u.team == Host.team == isBuff) {
            targets.Add(u);
        }
    }

    private void OnTargetOut(Area2D area) {
        if(area is Unit u && targets.Contains(u)) {
            targets.Remove(u);
        }
    }

    public override List<InfoEntryContent> GetDatas() {
        List<InfoEntryContent> list = new List<InfoEntryContent>() {
            new InfoEntryContent(isBuff? "范围增益" : "范围干扰", null, Icons.Buff, 32),
            new InfoEntryContent("目标", isBuff? "友方单位" : "敌对单位", null, 48)
        };
        // The buff scene is instanced only to read its name, value and length, then freed; value
        // 0.15 is shown as 15%.
        Buff b = buff.Instance<Buff>();
        list.Add(new InfoEntryContent(b.GetBuffName(), $"{b.value * 100}%", null, 48));
        list.Add(new InfoEntryContent("持续时间", $"{b.length} s", null, 48));

        list.Add(new InfoEntryContent("冷却时间", $"{cd} s", null, 48));
        list.Add(new InfoEntryContent("范围", range.ToString() + "格", null, 48));

        b.QueueFree();
        return list;
    }

    public override void Enable() {
        base.Enable();
        // A paused timer keeps its remaining time, so resuming continues the current interval.
        timer.Paused = false;
    }

    public override void Disable() {
        base.Disable();
        timer.Paused = true;
    }
}
