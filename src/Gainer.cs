/*
 * Gives the player creditGain credits every deltaTime seconds through the child Timer and emits
 * OnCreditGained each time. Enable and Disable unpause and pause that timer.
 */
using Godot;
using System.Collections.Generic;

public class Gainer : UnitComponent
{
    [Signal]
    public delegate void OnCreditGained();
    [Export]
    public float deltaTime;
    [Export]
    public int creditGain;
    private Timer timer;
    public override void _Ready()
    {
        // When Game is not valid the component still registers, but no timer is started.
        if (!Game.IsValid())
        {
            base._Ready();
            return;
        }
        // Non-player units return before base._Ready, so the component is never registered with
        // its unit and timer stays unset.
        if (GetNode<Unit>("..").team != Team.Player)
        {
            return;
        }
        base._Ready();
        timer = GetNode<Timer>("Timer");
        timer.WaitTime = deltaTime;
        timer.Connect("timeout", this, "OnGain");
        timer.Start();
    }

    public void OnGain()
    {
        Game.Player.AddCredit(creditGain);
        EmitSignal(nameof(OnCreditGained));
    }

    public override List<InfoEntryContent> GetDatas()
    {
        return new List<InfoEntryContent> {
            new InfoEntryContent("产能", null, Icons.Resource),
            new InfoEntryContent("资源产量", creditGain),
            new InfoEntryContent("冷却时间", deltaTime + " s")};
    }
    public override void Enable()
    {
        base.Enable();
        timer.Paused = false;
    }

    public override void Disable()
    {
        base.Disable();
        timer.Paused = true;
    }
}
