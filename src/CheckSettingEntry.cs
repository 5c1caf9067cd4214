/*
 * Base class for checkbox settings: it finds the "Check" button and routes its toggled signal to
 * OnChecked, which subclasses override.
 */
using Godot;

public class CheckSettingEntry : SettingEntry
{
	protected TextureButton check;
	public override void _Ready()
	{
		base._Ready();

		check = GetNode<TextureButton>("Check");
		check.Connect("toggled", this, "OnChecked");
	}


	protected virtual void OnChecked(bool isOn)
	{

	}
}
