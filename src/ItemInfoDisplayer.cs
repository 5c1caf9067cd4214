/*
 * Shows details for the unit behind a tapped DataRect. ShowInfo swaps in a fresh unit instance
 * under the anchor, fills the title and description, and reveals the description with a 0.3 second
 * tween. It then rebuilds the info list from the unit's data, from each turret's data with the
 * rect's matching extras, and from each component's data, with a blank row between sections.
 */
using Godot;

public class ItemInfoDisplayer : MarginContainer
{
	public static ItemInfoDisplayer Current { get; private set; }

	[Export]
	public NodePath anchorPath;
	[Export]
	public NodePath namePath;
	[Export]
	public NodePath descPath;
	[Export]
	public PackedScene infoEntry;
	private Node2D anchor;
	private Label title;
	private Label description;
	private Tween tween;
	private VBoxContainer infoContainer;

	public override void _Ready()
	{
		Current = this;
		anchor = GetNode<Node2D>(anchorPath);
		title = GetNode<Label>(namePath);
		description = GetNode<Label>(descPath);
		tween = description.GetNode<Tween>("Tween");
		infoContainer = GetNode<VBoxContainer>("Body/Scroll/InfoList");

	}

	public void ShowInfo(DataRect data)
	{
		if (anchor.GetChildCount() > 0)
		{
			foreach (var a in anchor.GetChildren())
			{
				((Node)a).QueueFree();
			}
		}
		// A new unit is instanced on every call; the old ones are only queued for freeing, so they
		// leave at the end of the frame.
		var unit = data.unit.Instance<Unit>();
		anchor.AddChild(unit);

		title.Text = unit.name;
		description.Text = unit.description;

		tween.StopAll();
		tween.InterpolateProperty(description, "percent_visible", 0, 1, 0.3f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
		tween.Start();

		foreach (var a in infoContainer.GetChildren())
		{
			((Control)a).QueueFree();
		}

		var s = unit.GetNodeOrNull<Ship>("Ship");
		// A Ship child under the preview unit, if there is one, is paused.
		s?.Pause();

		foreach (var a in unit.GetDatas())
		{
			CreateEntry(a);
		}
		CreateSpaceLine();
		int i = 0;
		foreach (var a in unit.Turrets)
		{
			foreach (var turretData in a.GetDatas())
			{
				CreateEntry(turretData);
			}
			// Extras are matched to turrets by position in unit.Turrets, so an extra with
			// turretIndex 0 joins the first turret.
			foreach (var extra in data.GetExtras(i))
			{
				CreateEntry(extra.dataName, extra.value, extra.icon, extra.iconSize);
			}
			CreateSpaceLine();
			i++;
		}

		foreach (var a in unit.Comps)
		{
			foreach (var info in a.GetDatas())
			{
				CreateEntry(info);
			}
			CreateSpaceLine();
		}
	}

	private void CreateEntry(string name, object value, Texture icon = null, float iconSize = 48f)
	{
		InfoEntry entry = infoEntry.Instance<InfoEntry>();
		entry.Init(name, value.ToString(), icon, iconSize);
		infoContainer.AddChild(entry);
	}

	private void CreateEntry(InfoEntryContent c)
	{
		CreateEntry(c.name, c.value, c.icon, c.iconSize);
	}

	private void CreateEntry(Texture icon, float iconSize = 48f)
	{
		CreateEntry("", "", icon, iconSize);
	}

	/// <summary>
	/// A blank row with no icon serves as the divider.
	/// </summary>
	private void CreateSpaceLine()
	{
		CreateEntry("", "", null);
	}
}
