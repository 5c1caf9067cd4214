/*
 * A pooled sprite that grows from zero scale while its alpha fades from startAlpha to zero over
 * length seconds. _Ready leaves it at alpha 0 until Start is called, and PoolInit reruns _Ready.
 */
using Godot;

public class RippleEffect : Sprite, IEffect, IPoolable
{
	[Export (PropertyHint.File)]
	public string packedScenePath = "";

	[Export]
	public float range;

	[Export]
	public float length;

	[Export]
	public float startAlpha;

	private PackedScene packedScene;

	private Tween tween;

	public PackedScene GetPoolScene()
	{
		return packedScene;
	}

	public void PoolInit()
	{
		Visible = true;
		_Ready();
	}

	public void PoolRelease()
	{
		Visible = false;
	}

	public override void _Ready()
	{
		if (packedScenePath != "")
		{
			packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
		}

		tween = GetNode <Tween> ("Tween");
		var color = Modulate;
		color.a = 0;
		this.Modulate = color;
	}

	public void Start()
	{
		tween.StopAll();
		// Final scale is range divided by 512, so a range of 256 ends at scale 0.5.
		tween.InterpolateProperty(this, "scale", Vector2.Zero, Vector2.One * range / 512f, length, Tween.TransitionType.Sine, Tween.EaseType.InOut);
		tween.InterpolateProperty(this, "modulate:a", startAlpha, 0, length, Tween.TransitionType.Sine, Tween.EaseType.InOut);
		tween.Start();
	}
}
