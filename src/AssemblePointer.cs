/*
 * Handles a tap on the game world after the last finger lifts. An empty spot becomes the player's
 * assemble point and plays a short pointer animation. A tapped unit is shown in the left panel
 * and, if it is an enemy, becomes the player's building target. Taps on UI, drags and taps during
 * building placement are ignored. _Ready hides the pointer and subscribes to finger-exit events,
 * and _ExitTree unsubscribes.
 */
using Godot;
using System.Collections.Generic;

public class AssemblePointer : Node2D
{
	private Sprite left, right, up, down;
	private Tween tween;

	public override void _Ready()
	{
		left = GetNode<Sprite>("l");
		right = GetNode<Sprite>("r");
		down = GetNode<Sprite>("d");
		up = GetNode<Sprite>("u");
		tween = GetNode<Tween>("Tween");

		Modulate = Colors.Transparent;
		InputManager.Instance.OnFingerExited += OnFingerExited;
	}

	public override void _ExitTree()
	{
		InputManager.Instance.OnFingerExited -= OnFingerExited;
	}

	private void OnFingerExited(Finger f)
	{
		// Acts only once no finger is left on screen, so lifting one finger of a multi-touch
		// gesture does nothing.
		if (InputManager.TouchCount != 0)
			return;
		if (f.OnUI)
			return;

		Vector2 pos = MainCamera.ScreenToGlobal(f.Position);

		// A finger that moved more than 5 pixels was a drag, not a tap.
		if ((f.OriginalPosition - f.Position).LengthSquared() > InputManager.MinimumSquaredDragDistance)
		{
			return;
		}

		// 如果处于建造状态
		if (BuildController.Instance.State == PointerState.Building)
		{
			return;
		}

		// Returns up to 32 overlapping shapes at the world point, but only the first one is
		// inspected below.
		var area = GetWorld2d().DirectSpaceState.IntersectPoint(pos, 32);
		// 如果为空
		if (area.Count == 0)
		{
			GameUI.LeftPanel.Disappear();
            Game.Player.SetAssemblePoint(pos);
			Position = pos;
			Animate();
			return;
		}
		// detect obj
		Unit u = (area[0] as Godot.Collections.Dictionary)["collider"] as Unit;

		if(u != null)
		{
			LeftPanel.Current.OnUnitClicked(u);

			if(u.team == Team.Enemy)
			{
                Game.Player.SetBuildingTarget(u);
            }
		}
	}

	public void Animate()
	{
		// Stopping first makes a repeated tap restart the animation from the beginning.
		tween.StopAll();

		// The four arms close in from 25 to 15 pixels over 0.1s, and the fade from alpha 1 to 0
		// starts after a 0.2s delay, so the pointer is gone about 0.3s after the tap.
		Modulate = Colors.White;
		tween.InterpolateProperty(
				left, "position:x",
				-25, -15,
				.1f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.InterpolateProperty(
				right, "position:x",
				 25, 15,
				 .1f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.InterpolateProperty(
				up, "position:y",
				-25, -15,
				.1f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.InterpolateProperty(
				down, "position:y",
				25, 15,
				.1f, Tween.TransitionType.Linear, Tween.EaseType.In
			);
		tween.InterpolateProperty(
				this, "modulate:a",
				1, 0,
				.1f, Tween.TransitionType.Linear, Tween.EaseType.In,
				.2f
			);

		tween.Start();
	}
}
