/*
 * Publishes the player's base through static properties, draws its build range at MaxBuildRange*64
 * px (5 gives 320), and makes the Game lose when the base leaves the tree.
 */
using Godot;

public class Base : RangedUnitComponent
{
    [Export] public float MaxBuildRange { get; private set; }

    public static Unit Unit { get; private set; }
    public static Base Instance { get; private set; }

    public override void _Ready()
    {
        base._Ready();
        Unit = Host;
        Instance = this;
        rangeLine = GetNode<CircleLine>("Circle");
        rangeLine.SetRange(MaxBuildRange * 64);
    }

    public override void _ExitTree()
    {
        if (Game.Instance != null)
            Game.Instance.Lose();
    }
}
