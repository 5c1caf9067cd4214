/*
 * Base for unit parts. _Ready registers the component with the unit, so overrides must call
 * base._Ready. Enable and Disable set IsEnabled, while ShowBar does nothing and GetDatas returns
 * an empty list by default.
 */
using System.Collections.Generic;
using Godot;

public class UnitComponent : Component2D<Unit>,IDataProvider
{
    public bool IsEnabled { get; private set; } = true;

    public override void _Ready()
    {
        Host.Register(this);
    }

    public virtual void Enable()
    {
        IsEnabled = true;
    }

    public virtual void Disable()
    {
        IsEnabled = false;
    }

    public virtual void ShowBar()
    {
        return;
    }

    public virtual List<InfoEntryContent> GetDatas()
    {
        return new List<InfoEntryContent>();
    }
}
