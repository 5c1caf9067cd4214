/*
 * Area shield for the unit's own team. Units entering the detector range get this shield through
 * AddShield, and lose it when they leave or when the shield exits the tree. It refills at
 * shieldRechargeRate per second up to maxShield. TakeDamage absorbs hits into it, and once emptied
 * it absorbs nothing until full again. ShieldChanged fires about once per second and on every hit.
 */
using System;
using System.Collections.Generic;
using Godot;

public class Shield : RangedUnitComponent
{
    [Signal]
    public delegate void ShieldChanged(float value, bool isDrain);
    [Signal]
    public delegate void ShieldDrained();
    [Export]
    public float maxShield;
    [Export]
    public float shieldRechargeRate;
    [Export]
    public float range;
    [Export]
    public float animationLength;
    private Sprite img;
    private Detector detector;
    private Tween tween;
    //UI
    private UnitHPBar bar;
    public float ShieldValue { get; private set; }
    private bool isDrain = false;
    private float cd;

    public override void _Ready()
    {
        base._Ready();
        img = GetNode<Sprite>("Sprite");
        img.Scale = range * Vector2.One / 8;
        img.Modulate = Colors.Transparent;
        ShieldValue = maxShield;
        detector = GetNode<Detector>("Detector");
        detector.targetTeam = GetParent<Unit>().team;
        detector.Range = range * 64;
        detector.Connect("OnUnitEnter", this, "OnUnitEnter");
        detector.Connect("OnUnitLeave", this, "OnUnitLeave");
        tween = GetNode<Tween>("Tween");
        rangeLine = GetNode<CircleLine>("Circle");
        rangeLine.SetRange(range * 64);
        rangeLine.Modulate = Colors.Transparent;

        bar = GetNode<UnitHPBar>("KeepLevel/ShieldBar");

        bar.SetTargetValue(ShieldValue / maxShield);
    }
    public override void _Process(float delta)
    {
        // The clamp keeps the value within 0 to maxShield. Only reaching exactly maxShield clears
        // the drained state.
        ShieldValue += shieldRechargeRate * delta;
        ShieldValue = Mathf.Clamp(ShieldValue, 0, maxShield);

        if (ShieldValue == maxShield)
        {
            isDrain = false;
        }
        // cd gathers frame time, so listeners hear of recharge about once per second, since
        // recharging emits nothing by itself.
        cd += delta;
        if (cd > 1)
        {
            cd = 0;
            EmitSignal(nameof(ShieldChanged), ShieldValue, isDrain);
        }
    }

    public override void _ExitTree()
    {
        foreach (Unit item in detector.GetUnits())
        {
            item.RemoveShield(this);
        }
    }

    public override void ShowBar()
    {
        bar.Appear();
    }
    /// <summary>
    /// Returns the damage left over for the unit. That is 0 when disabled or when damage is not
    /// positive, and all of it while drained. Otherwise it is 0 even if the hit overran: 30 damage
    /// on a 20 shield empties it, sets drained and returns 0.
    /// </summary>
    public float TakeDamage(float damage)
    {
        if (!IsEnabled)
        {
            return 0;
        }
        if (damage <= 0)
        {
            return 0;
        }
        if (isDrain)
        {
            return damage;
        }
        ShieldValue -= damage;
        if (ShieldValue < 0)
        {
            ShieldValue = 0;
            isDrain = true;
        }
        bar.Appear(ShieldValue / maxShield);
        tween.StopAll();
        // Flashes the shield sprite from half opacity to clear over animationLength.
        tween.InterpolateProperty(img, "modulate:a", 0.5f, 0, animationLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();
        EmitSignal(nameof(ShieldChanged), ShieldValue, isDrain);
        if (isDrain)
        {
            EmitSignal(nameof(ShieldDrained));
        }
        return 0;
    }

    private void OnUnitEnter(Unit u)
    {
        u.AddShield(this);
    }

    private void OnUnitLeave(Unit u)
    {
        u.RemoveShield(this);
    }

    public override List<InfoEntryContent> GetDatas()
    {
        return new List<InfoEntryContent>
        {
            new InfoEntryContent("护盾", null, Icons.Shield),
            new InfoEntryContent("护盾量", maxShield),
            new InfoEntryContent("充能速率", shieldRechargeRate + " /s"),
            new InfoEntryContent("范围", range + "格")
        };
    }
}
