/*
 * Keeps a list of registered areas so that only one of them stays selected. It re-emits selection
 * or a global deselect.
 */
using Godot;
using System;
using System.Collections.Generic;

public class SelectableAreaGroup : Node
{
    [Signal]
    public delegate void Deselected();

    [Signal]
    public delegate void Selected(SelectableArea area);

    private List<SelectableArea> areas = new List<SelectableArea>();

    public virtual void DeselectAll()
    {
        areas.ForEach(i => i.Deselect());
        EmitSignal(nameof(Deselected));
    }

    protected virtual void OnItemSelected(SelectableArea item)
    {
        // Others are cleared before Selected is emitted, so listeners see a single selected area.
        ClearOtherSelection(item);
        EmitSignal(nameof(Selected), item);
    }

    private void ClearOtherSelection(SelectableArea selected)
    {
        areas.ForEach(i =>
        {
            if (i != selected)
            {
                i.Deselect();
            }
        });
    }

    public void Register(SelectableArea area)
    {
        areas.Add(area);
        // The area is bound as an extra argument so OnItemSelected knows which area fired.
        area.Connect(nameof(Selected), this, nameof(OnItemSelected), new Godot.Collections.Array(area));
    }

    public void Remove(SelectableArea area)
    {
        // The guard avoids disconnecting an area that was never registered.
        if (areas.Contains(area))
        {
            areas.Remove(area);
            area.Disconnect(nameof(Selected), this, nameof(OnItemSelected));
        }
    }
}
