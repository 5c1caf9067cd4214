/*
 * Heals its unit while enabled and not healthy by passing negative damage to Host.TakeDamage: a
 * _RepairRate of 5 restores 5 per second, scaled by frame time.
 */
using Godot;
using System.Collections.Generic;

public class SelfRepair : UnitComponent
{
    [Export]
    private float _RepairRate = 0;
    public override void _Process(float delta)
    {
        if (!IsEnabled)
        {
            return;
        }
        if (!Host.IsHealthy())
        {
            Host.TakeDamage(-_RepairRate * delta, 0, DamageType.Normal);
        }
    }

    public override List<InfoEntryContent> GetDatas()
    {
        return new List<InfoEntryContent>() { new InfoEntryContent("自动修复", Icons.SelfRepair),
        new InfoEntryContent("每秒修复", _RepairRate)
        };
    }
}
