/*
 * Collects the ParallaxLayer children once at startup and fades all of their modulate values
 * together on one shared Tween, either to a dark tint or back to white.
 */
using System.Collections.Generic;
using Godot;

public class Background : ParallaxBackground
{
	[Export]
	private float duration = .2f;

	[Export]
	private Color darkModulate = Color.Color8(30, 30, 30);

	private List<ParallaxLayer> layers = new List<ParallaxLayer>();

	private Tween tween;

	public override void _Ready()
	{
		tween = GetNode <Tween> ("Tween");

		// Only direct children are checked, and only once, so layers added later are never faded.
		foreach (var item in GetChildren())
		{
			if (item is ParallaxLayer node)
			{
				layers.Add(node);
			}
		}
	}

	public void DarkOut()
	{
		// Stopping first keeps an unfinished fade from fighting the new one, and the null start
		// value makes each fade begin at the layer's current colour.
		tween.StopAll();

		foreach (var item in layers)
		{
			tween.InterpolateProperty(item, "modulate", null, darkModulate, duration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
		}

		tween.Start();
	}

	public void Normal()
	{
		tween.StopAll();

		foreach (var item in layers)
		{
			tween.InterpolateProperty(item, "modulate", null, Colors.White, duration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
		}

		tween.Start();
	}
}
