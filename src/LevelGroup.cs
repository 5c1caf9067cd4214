/*
 * Selection group for level marks: selecting one emits LevelSelected with that mark and moves the
 * camera to it, and moving the camera by input deselects everything.
 */
using Godot;

public class LevelGroup : SelectableAreaGroup
{
    [Signal] public delegate void LevelSelected(LevelMark level);
    [Export] private NodePath camPath;

    private MainCamera cam;



    public override void _Ready()
    {
        cam = GetNode<MainCamera>(camPath);
        // Dragging the camera by input clears the current selection.
        cam.Connect("MovedByInput", this, "DeselectAll");
    }


    protected override void OnItemSelected(SelectableArea item)
    {
        base.OnItemSelected(item);

        EmitSignal("LevelSelected", item);
        
        cam.SetTargetPos(item.GlobalPosition);
    }
}
