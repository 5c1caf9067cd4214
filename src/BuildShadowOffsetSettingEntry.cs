/*
 * Checkbox entry that shows the stored build-shadow-offset setting and saves each later toggle.
 */
using Godot;

public class BuildShadowOffsetSettingEntry : CheckSettingEntry
{
	private bool isReady = false;


	public override void _Ready()
	{
		base._Ready();
		check.Pressed = GlobalData.BuildShadowOffset;
		// Set after the initial assignment, so any callback that assignment triggers does not
		// save.
		isReady = true;
	}

	protected override void OnChecked(bool isOn)
	{
		if (!isReady)
		{
			return;
		}
		GlobalData.BuildShadowOffset = isOn;
		GlobalData.Save();
	}
}
