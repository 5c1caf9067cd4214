/*
 * A Line2D trail that records its own global position each frame, keeps only the newest maxCount
 * samples, and draws them relative to the latest one. GlobalRotation is zeroed every frame so the
 * parent's turning does not rotate the line.
 */
using System.Collections.Generic;
using Godot;

public class Trail : Line2D
{
	[Export]
	public bool enabled = true;

	[Export]
	public int maxCount;

	List <Vector2> positions = new List<Vector2>();

	private Node2D owner;

	public override void _Ready()
	{
		owner = GetNode <Node2D> ("..");
	}

	public override void _Process(float delta)
	{
		GlobalRotation = 0;
		UpdateTrail();
	}

	public void UpdateTrail()
	{
		if (!enabled)
		{
			return;
		}

		positions.Add(GlobalPosition);

		if (positions.Count > maxCount)
		{
			positions.RemoveAt(0);
		}

		Points = positions.ToArray();

		for (int i = 0; i < Points.Length; i++)
		{
			SetPointPosition(i, Points[i] - Points[Points.Length-1]);
		}
	}

	public void Clear()
	{
		Points = new Vector2[]{ };
		positions.Clear();
	}
}
