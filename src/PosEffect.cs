/*
 * A pooled sprite that tweens its position from pos1 to pos2 over duration with sine easing. With
 * pingPong set, it also queues the return to pos1 with a delay of duration, so the return starts
 * when the first leg ends. PoolInit reruns _Ready to fetch the Tween again and reload the pool
 * scene.
 */
using Godot;

public class PosEffect : Sprite, IEffect, IPoolable
{
	[Export (PropertyHint.File)]
	public string packedScenePath = "";

	[Export]
	public Vector2 pos1;

	[Export]
	public Vector2 pos2;

	[Export]
	public float duration;

	[Export]
	public bool pingPong;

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
		tween = GetNode <Tween> ("Tween");

		if (packedScenePath != "")
		{
			packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
		}
	}

	public void Start()
	{
		tween.StopAll();
		tween.InterpolateProperty(this, "position", pos1, pos2, duration, Tween.TransitionType.Sine, Tween.EaseType.InOut);

		if (pingPong)
		{
			tween.InterpolateProperty(this, "position", pos2, pos1, duration, Tween.TransitionType.Sine, Tween.EaseType.InOut, duration);
		}

		tween.Start();
	}
}
