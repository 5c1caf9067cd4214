/*
 * Checkbox entry that shows the stored show-damage-text setting and saves each toggle right away.
 */
using Godot;

public class DamageTextSettingEntry : CheckSettingEntry
{
	public override void _Ready()
	{
		base._Ready();

		check.Pressed = GlobalData.ShowDamageText;
	}


	protected override void OnChecked(bool isOn)
	{
		GlobalData.ShowDamageText = isOn;
		GlobalData.Save();
	}
}
