/*
 * Tracks up to two touches as Finger objects in slots indexed by touch index and raises events for
 * them. _Input sees every touch first, creating the finger on press and, on release, raising
 * OnFingerExited before clearing the slot; drags update it and raise OnFingerDragged once it has
 * moved far enough. _UnhandledInput only gets touches the UI did not take, marks the finger as off
 * the UI and raises OnFingerEnteredOnScreen. GetFinger reads the slots through the static
 * Instance.
 */
using Godot;

/// <summary>
/// 处理玩家输入
/// </summary>
public class InputManager : Node
{
	public delegate void FingerEnteredOnScreen(Finger f);
	public delegate void FingerDragged(Finger f);
	public delegate void FingerExited(Finger f);

	public const int MaxTouchCount = 2;
	public const float MinimumSquaredDragDistance = 25f;

	public event FingerEnteredOnScreen OnFingerEnteredOnScreen;
	public event FingerDragged OnFingerDragged;
	public event FingerExited OnFingerExited;
	public static InputManager Instance { get; private set; }

	private static Finger[] fingers = new Finger[MaxTouchCount];
	public static int TouchCount { get; private set; }
	public static bool IsTouching => TouchCount != 0;

	public override void _Ready()
	{
		Instance = this;
		// Process mode keeps touches tracked while the tree is paused.
		PauseMode = PauseModeEnum.Process;
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventScreenTouch newTouch)
		{
			// Touches with index 2 or higher are ignored.
			if (newTouch.Index >= MaxTouchCount) return;
			if (newTouch.Pressed)
			{
				TouchCount++;
				fingers[newTouch.Index] = new Finger(newTouch.Position);
			}
			else
			{
				TouchCount--;
				OnFingerExited?.Invoke(fingers[newTouch.Index]);
				fingers[newTouch.Index] = null;
			}
		}
		else if (@event is InputEventScreenDrag drag)
		{
			if (drag.Index >= MaxTouchCount) return;
			fingers[drag.Index].Position = drag.Position;
			fingers[drag.Index].Delta = drag.Relative;
			// Dragged fires only once the finger is more than 5 pixels from where it started;
			// after that every further move fires it.
			if (fingers[drag.Index].TotalDelta.LengthSquared() <= MinimumSquaredDragDistance) return;
			OnFingerDragged?.Invoke(fingers[drag.Index]);
		}
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (@event is InputEventScreenTouch newTouch)
		{
			if (newTouch.Index >= MaxTouchCount) return;
			if (newTouch.Pressed)
			{
				// Reaching unhandled input means no control took the press, so the finger is
				// marked as not on UI.
				fingers[newTouch.Index].OnUI = false;
				OnFingerEnteredOnScreen?.Invoke(fingers[newTouch.Index]);
			}
		}
	}

	public static Finger GetFinger(int index) => Instance._GetFinger(index);

	/// <summary>
	/// Returns the index-th live finger in slot order, not the slot itself: with slot 0 released
	/// and slot 1 held, TouchCount is 1 and index 0 returns slot 1's finger. An index at or above
	/// TouchCount logs an error and returns null.
	/// </summary>
	private Finger _GetFinger(int index)
	{
		if (index >= TouchCount)
		{
			Log.E(this, $"错误: index超过触摸总数! index: {index}, 总数: {TouchCount}");
			return null;
		}
		for (int i = 0, j = 0; i < MaxTouchCount; i++)
		{
			if (fingers[i] == null) continue;
			if (index == j)
			{
				return fingers[i];
			}
			j++;
		}
		Log.E(this, "");
		return null;
	}
}

/// <summary>
/// 手指触碰。用于定义最小可触碰反应，单点为鼠标点击/手指触碰，多点为多指触碰。
/// </summary>
public class Finger : Reference
{
	/// <summary>
	/// 手指的初始位置
	/// </summary>
	public Vector2 OriginalPosition { get; set; }

	/// <summary>
	/// 手指的最新位置。
	/// </summary>
	public Vector2 Position { get; set; }

	/// <summary>
	/// 手指这次移动的增量.
	/// </summary>
	public Vector2 Delta { get; set; }

	/// <summary>
	/// 手指相对与原本位置的增量
	/// </summary>
	public Vector2 TotalDelta => Position - OriginalPosition;

	/// <summary>
	/// 是否在UI上
	/// </summary>
	public bool OnUI { get; set; } = true;

	/// <summary>
	/// Delta starts at zero and OnUI at true until _UnhandledInput clears it.
	/// </summary>
	public Finger(Vector2 origin)
	{
		OriginalPosition = origin;
		Position = origin;
	}
}
