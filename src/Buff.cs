/*
 * Applies a timed change to a Unit's speed, its turret cooldowns or its turret damage. Init stores
 * each change as value times the current stat and adds it. _Process counts the length down and
 * asks the owner to remove the buff, and _ExitTree subtracts the stored amounts again. A speed of
 * 100 with value 0.2 gains 20 and later loses exactly 20.
 */
using System.Collections.Generic;
using Godot;

public class Buff : Node2D
{
    [Export] public BuffType type;
    [Export] public float value;
    [Export] public float length;
    [Export] public Texture icon;

    private Unit _Owner;
    private float _CD;
    /// <summary>
    /// Amounts are stored per turret by index, so the owner's turret list must keep the same order
    /// and count until the buff exits.
    /// </summary>
    private List<float> _Temps = new List<float>();

    public string buffID;

    public override void _Process(float delta)
    {
        // Removal itself is left to the owner.
        if ((_CD -= delta) <= 0)
            _Owner.RemoveBuff(this);
    }

    public override void _ExitTree()
    {
        var turrets = _Owner.Turrets;
        switch (type)
        {
            case BuffType.SpeedP:
                _Owner.speed -= _Temps[0];
                break;
            case BuffType.FireCoolDownP:
                for (int i = 0; i < turrets.Count; i++)
                {
                    turrets[i].cd -= _Temps[i];
                }
                break;
            case BuffType.DamageP:
                for (int i = 0; i < turrets.Count; i++)
                {
                    turrets[i].damage -= _Temps[i];
                }
                break;
        }
    }

    public void Init(Unit u)
    {
        this._Owner = u;
        this._CD = length;

        switch (type)
        {
            case BuffType.SpeedP:
                _Temps.Add(_Owner.speed * value);
                u.speed += _Temps[0];
                break;
            case BuffType.FireCoolDownP:
                foreach (var item in u.Turrets)
                {
                    _Temps.Add(item.cd * value);
                    item.cd += _Temps[_Temps.Count - 1];
                }
                break;
            case BuffType.DamageP:
                foreach (var item in u.Turrets)
                {
                    _Temps.Add(item.damage * value);
                    item.damage += _Temps[_Temps.Count - 1];
                }
                break;
        }
    }

    public float GetProcess()
    {
        // Elapsed share of the duration, from 0 at the start to 1 at expiry.
        return 1 - _CD / length;
    }

    public bool IsBuff()
    {
        switch (type)
        {
            case BuffType.SpeedP:
                return value > 0;
            case BuffType.FireCoolDownP:
                // A negative cooldown change shortens reloads, so it counts as a buff.
                return value < 0;
            case BuffType.DamageP:
                return value > 0;
        }
        return true;
    }

    public string GetBuffName()
    {
        switch (type)
        {
            case BuffType.SpeedP:
                return "速度";
            case BuffType.FireCoolDownP:
                return "炮塔冷却";
            case BuffType.DamageP:
                return "伤害";
        }
        return "忘了给名字啦:(";
    }
}
