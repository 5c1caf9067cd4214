/*
 * A touchable picture that, when tapped, asks ItemInfoDisplayer to show its unit; on ready it
 * collects its ExtraDataForDisplay children, grouped by turret index, so the displayer can add
 * them beside each turret's data.
 */
using Godot;
using System.Collections.Generic;

public class DataRect : TextureRect
{
	[Signal]
	public delegate void Clicked(DataRect data);

	[Signal]
	public delegate void Pressed();

	[Export]
	public PackedScene unit;

	private Vector2 lastTouchPos;
	private List<ExtraDataForDisplay> extras = new List<ExtraDataForDisplay>();
	private Dictionary<int, List<ExtraDataForDisplay>> extrasDic = new Dictionary<int, List<ExtraDataForDisplay>>();


	public override void _Ready()
	{
		foreach (var a in GetChildren())
		{
			if (a is ExtraDataForDisplay extra)
			{
				extras.Add(extra);
				// Extras with a negative turretIndex stay only in the full list.
				if (extra.turretIndex < 0) continue;
				if (!extrasDic.ContainsKey(extra.turretIndex))
				{
					extrasDic.Add(extra.turretIndex, new List<ExtraDataForDisplay>());
				}
				extrasDic[extra.turretIndex].Add(extra);
			}
		}
		// ItemInfoDisplayer.Current must already be set here, so the displayer has to be ready
		// before this node.
		Connect(nameof(Clicked), ItemInfoDisplayer.Current, nameof(ItemInfoDisplayer.ShowInfo));
	}
	public override void _GuiInput(InputEvent @event)
	{
		if (@event is InputEventScreenTouch newTouch)
		{
			if (newTouch.Pressed)
			{
				lastTouchPos = newTouch.Position;
			}
			else
			{
				// A release more than 5 pixels from the press (squared distance over 25) counts as
				// a drag, not a tap.
				if ((newTouch.Position - lastTouchPos).LengthSquared() > InputManager.MinimumSquaredDragDistance) return;
				EmitSignal(nameof(Clicked), this);
				EmitSignal(nameof(Pressed));
			}
		}
	}

	public List<ExtraDataForDisplay> GetExtras(int index = -1)
	{
		// -1 returns the internal full list; an index with no extras gets a fresh empty list.
		if (index == -1) return extras;
		if (extrasDic.ContainsKey(index))
			return extrasDic[index];
		return new List<ExtraDataForDisplay>();
	}
}
