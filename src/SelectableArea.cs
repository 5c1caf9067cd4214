/*
 * A touchable area that flags itself selected or deselected and emits matching signals. On
 * entering the tree it finds a SelectableAreaGroup up to five ancestors up. It registers with that
 * group in _Ready and leaves it on exit.
 */
using Godot;
using System;
using System.Collections.Generic;

public class SelectableArea : Area2D
{
    [Signal]
    public delegate void Deselected();

    [Signal]
    public delegate void Selected();

    public bool IsSelected { get; protected set; } = false;

    private SelectableAreaGroup group;

    // 注册到组
    public override void _EnterTree()
    {
        var path = "..";

        // Runs in _EnterTree, so the group is known before _Ready registers with it.
        for (var i = 0; i < 5; i++)
        {
            group = GetNodeOrNull<SelectableAreaGroup>(path);
            if (group != null)
                break;

            path += "/..";
        }
    }

    public override void _Ready()
    {
        if (group != null)
        {
            group.Register(this);
        }
    }

    public override void _InputEvent(Godot.Object viewport, InputEvent @event, int shapeIdx)
    {
        // Selection fires on touch release, not on press.
        if (@event is InputEventScreenTouch eventTouch && eventTouch.Pressed == false)
        {
            Select();
        }
    }

    public override void _ExitTree()
    {
        // The group may already be freed during teardown, so its validity is checked first.
        if (IsInstanceValid(group))
        {
            group.Remove(this);
        }
    }

    /// <summary>
    /// Other areas are not deselected here. The group does that when it receives Selected.
    /// </summary>
    public virtual void Select()
    {
        IsSelected = true;
        EmitSignal("Selected");
    }

    public virtual void Deselect()
    {
        IsSelected = false;
        EmitSignal("Deselected");
    }
}
