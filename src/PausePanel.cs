/*
 * Pause overlay. The pause button pauses the tree and fades the overlay in. Releasing a touch on
 * it fades it out, hides it when the timer fires, and keeps the tree paused only in build mode.
 */
using Godot;

public class PausePanel : ColorRect
{
	private Tween tween;
	private Timer timer;
	private bool isShowing;


	public override void _Ready()
	{
		tween = GetNode<Tween>("Tween");
		timer = GetNode<Timer>("Timer");
	}

	public void OnPauseBtnClicked()
	{
		if (isShowing)
		{
			return;
		}
		isShowing = true;
		// Pauses first, so the game stops while the fade plays.
		GetTree().Paused = true;
        Visible = true;
        tween.StopAll();
		tween.InterpolateProperty(this, "modulate:a", 0, 1, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
		tween.Start();
	}


	public override void _GuiInput(InputEvent @event)
    {
		if (@event is InputEventScreenTouch evt && !evt.Pressed)
		{
			if (!isShowing)
			{
				return;
			}
			isShowing = false;
            tween.StopAll();
            tween.InterpolateProperty(this, "modulate:a", 1, 0, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
            tween.Start();

			// The timer matches the 0.2 s fade, so Timeout hides the panel just as it becomes
			// transparent.
			timer.Start(0.2f);
			// Build mode keeps the game paused after the overlay closes.
			GetTree().Paused = Game.Instance.IsBuildMode;
		}
    }


	public void Timeout()
	{
		Visible = false;
	}
}
