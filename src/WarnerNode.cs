/*
 * A sprite that starts playing its ColorChange animation forward at normal speed once ready.
 */
using Godot;

public class WarnerNode : Sprite
{
	private AnimationPlayer ani;

	public override void _Ready()
	{
		ani = GetNode<AnimationPlayer>("Ani");
		ani.Play("ColorChange", -1, 1, false);
	}
}
