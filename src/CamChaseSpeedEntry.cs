/*
 * Slider entry for camera chase speed: the slider holds the stored speed times 100, the label
 * shows it as a multiplier, and a changed drag saves the divided-back value.
 */
using Godot;

public class CamChaseSpeedEntry : SliderSettingEntry
{
	public override void _Ready()
	{
		base._Ready();

		slider.Value = GlobalData.CamChaseSpeed * 100f;
		UpdateText();
	}

    protected override void OnDragEnded(bool valueChanged)
    {
        base.OnDragEnded(valueChanged);
		if (!valueChanged)
		{
			return;
		}

        GlobalData.CamChaseSpeed = (float)slider.Value / 100f;
		GlobalData.Save();
    }

	protected override void UpdateText()
	{
		// Shows the multiplier; for example, a slider value of 150 reads "x1.5".
		valueText.Text = "x" + (slider.Value / 100d).ToString();
	}
}
