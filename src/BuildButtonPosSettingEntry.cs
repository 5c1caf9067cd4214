/*
 * Checkbox entry that shows the stored build-button position setting and saves each later toggle.
 */
using Godot;

public class BuildButtonPosSettingEntry : CheckSettingEntry
{
	private bool isReady = false;


	public override void _Ready()
	{
		base._Ready();
		check.Pressed = GlobalData.IsBuildButtonAtRightBottom;
		// Set only after the initial check.Pressed assignment, so any toggle callback it triggers
		// is ignored instead of saving.
		isReady = true;
	}

	protected override void OnChecked(bool isOn)
	{
		if (!isReady)
		{
			return;
		}
		GlobalData.IsBuildButtonAtRightBottom = isOn;
		GlobalData.Save();
	}
}
