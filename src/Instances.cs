/*
 * Gives static access to a few shared scene nodes, looked up by child path when this node is
 * ready; they stay null until then and are overwritten by each later instance's _Ready.
 */
using Godot;

public class Instances : Node
{
	public static Instances Current { get; private set; }
	public static AssemblePointer AssemblePointer { get; private set; }
	public static Node2D DamageTextParent { get; private set; }
	public static MainCamera MainCamera { get; private set; }
	public static Node2D ShadowParent { get; private set; }

	public override void _Ready()
	{
		Current = this;
		AssemblePointer = GetNode<AssemblePointer>("AssemblePointer");
		DamageTextParent = GetNode<Node2D>("DamageTextParent");
		MainCamera = GetNode<MainCamera>("Cam");
		ShadowParent = GetNode<Node2D>("ShadowParent");
	}
}
