/*
 * Marks where the next wave will appear. It asks the spawner for the current pack's spawn
 * positions, puts a point sprite at each one, and places an arrow at the origin aimed at it. The
 * arrows fade in with a short slide. ClearWarnNodes frees the points at once and fades the arrows
 * out, freeing each one from a tween callback.
 */
using Godot;
using System.Collections.Generic;

public class Warner : Node
{
	[Export]
	public float animDuration = .2f;

	[Export]
	public float animIntensity = 5;

	[Export]
	private PackedScene warnerPoint;

	[Export]
	private PackedScene warnerArrow;

	List <Sprite> points = new List<Sprite>();

	List <Sprite> arrows = new List<Sprite>();

	private Tween tween;

	public override void _Ready()
	{
		tween = GetNode <Tween> ("Tween");
		// Deferred so that Game.EnemySpawner, set in Game._Ready, and the registered packs exist
		// before the positions are read.
		CallDeferred("CreateWarnNodes");
	}

	private void CreateWarnNodes()
	{
		tween.StopAll();

		foreach (var item in Game.EnemySpawner.GetNextSummonPositions())
		{
			var point = warnerPoint.Instance <Sprite>();
			point.Position = item;
			AddChild(point);
			points.Add(point);

			var arrow = warnerArrow.Instance <Sprite>();
			arrow.Position = Vector2.Zero;
			arrow.Rotation = Vector2.Up.AngleTo(item);
			tween.InterpolateProperty(arrow, "modulate:a", 0, 1, animDuration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
			tween.InterpolateProperty(arrow, "position", Vector2.Up.Rotated(arrow.Rotation) * animIntensity, Vector2.Zero, animDuration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
			AddChild(arrow);
			arrows.Add(arrow);
		}

		tween.Start();
	}

	private void ClearWarnNodes()
	{
		foreach (var item in points)
		{
			item.QueueFree();
		}

		points.Clear();

		tween.StopAll();
		foreach (var item in arrows)
		{
			tween.InterpolateProperty(item, "modulate:a", 1, 0, animDuration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
			tween.InterpolateProperty(item, "position", Vector2.Zero, Vector2.Up.Rotated(item.Rotation) * animIntensity, animDuration, Tween.TransitionType.Sine, Tween.EaseType.InOut);
			tween.InterpolateCallback(this, animDuration, "DeleteItem", item);
		}

		tween.Start();
		// Clearing the list right away is fine because each arrow is passed to its DeleteItem
		// callback as an argument.
		arrows.Clear();
	}

	private void DeleteItem(Sprite item)
	{
		item.QueueFree();
	}
}
