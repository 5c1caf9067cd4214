using Godot;

/// <summary>
/// Health bar that eases toward the boss's latest health fraction instead of jumping.
/// </summary>
public class BossBar : TextureProgress
{
	[Export]
	private float animSpeed = 0.1f;

	private float targetVal;
	private bool isChanging;

	public override void _Process(float delta)
	{
		if (!isChanging)
			return;

		// Moves a fixed fraction of the remaining gap each frame, so the rate depends on frame
		// rate.
		var last = Value;
		Value = Mathf.Lerp((float)Value, targetVal, animSpeed);

		// Snaps once within 0.001, or once the bar's step rounds the move away, so the lerp does
		// not run forever.
		if (Value == last || Mathf.Abs((float)Value - targetVal) <= 0.001)
		{
			Value = targetVal;
			isChanging = false;
		}
	}

	private void OnBossSpawned()
	{
		Visible = true;
	}

	private void OnBossStateChanged(float hpPercent)
	{
		// hpPercent is a 0..1 fraction; 0.4 with MaxValue 100 gives 40.
		targetVal = (float)(hpPercent * MaxValue);
		isChanging = true;
	}

	private void OnBossDestroyed()
    {
        Visible = false;
    }
}
