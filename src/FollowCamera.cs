/*
 * A camera that pans opposite to screen drags. SetTargetPosition keeps the center half a zoomed
 * screen inside the Limit edges, so at width 1000, zoom 1 and LimitLeft 0 the smallest x is 500.
 */
using Godot;

public class FollowCamera : Camera2D
{
    private Vector2 ScreenSize => GetViewportRect().Size;

    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event is InputEventScreenDrag drag)
        {
            SetTargetPosition(Position - drag.Relative);
        }
    }

    public void SetTargetPosition(Vector2 pos)
    {
        Position = pos;
        Position = Vector2.Right * Mathf.Clamp(Position.x, LimitLeft + ScreenSize.x * Zoom.x / 2, LimitRight - ScreenSize.x * Zoom.x / 2)
                 + Vector2.Down * Mathf.Clamp(Position.y, LimitTop + ScreenSize.y * Zoom.y / 2, LimitBottom - ScreenSize.y * Zoom.y / 2);
    }

    public void Reset()
    {
        Position = Vector2.Zero;
    }
}
