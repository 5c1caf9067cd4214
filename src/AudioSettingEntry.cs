/*
 * Binds a slider to one of three volume settings picked by the exported type. On ready it loads
 * the stored volume into the slider. While the user drags, it applies the value every frame so the
 * change is heard live. When a drag ends with a changed value, it applies the value once more and
 * saves it.
 */
using Godot;

public class AudioSettingEntry : SliderSettingEntry
{
	[Export] private AudioType type;


	public override void _Ready()
	{
		base._Ready();

		switch (type)
		{
			case AudioType.Master:
				// The slider works in units 100 times the stored volume, so a stored 0.8 shows as
				// 80.
				slider.Value = GlobalData.VolumeMaster * 100;
				break;
			case AudioType.Music:
				slider.Value = GlobalData.VolumeMusic * 100;
				break;
			case AudioType.Effect:
				slider.Value = GlobalData.VolumeEffect * 100;
				break;
		}
		UpdateText();
	}


	public override void _Process(float delta)
	{
		base._Process(delta);

		if (isDragging)
		{
			// Converts back to the stored scale; for example, a slider value of 80 becomes 0.8.
			float value = (float)slider.Value / 100f;
			switch (type)
			{
				case AudioType.Master:
					GlobalData.SetMasterVolume(value);
					break;
				case AudioType.Music:
					GlobalData.SetMusicVolume(value);
					break;
				case AudioType.Effect:
					GlobalData.SetEffectVolume(value);
					break;
			}
		}
	}


    protected override void OnDragEnded(bool valueChanged)
    {
        base.OnDragEnded(valueChanged);
		if (!valueChanged)
		{
			return;
		}

		// Applies the final value after the last drag frame, then saves; a drag that changes
		// nothing skips saving.
		float value = (float)slider.Value / 100f;
        switch (type)
        {
            case AudioType.Master:
                GlobalData.SetMasterVolume(value);
                break;
            case AudioType.Music:
                GlobalData.SetMusicVolume(value);
                break;
            case AudioType.Effect:
                GlobalData.SetEffectVolume(value);
                break;
        }
		GlobalData.Save();
    }
}
