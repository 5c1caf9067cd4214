/*
 * Touch camera for the map. One finger pans the camera against the finger's motion, and two
 * fingers set a pinch zoom target that _Process eases toward. While BuildController is placing a
 * building, a finger near a screen edge scrolls the view and moves the placement shadow. Panning
 * also moves BuildController between its Normal and Moving states, and every position is clamped
 * so the zoomed view stays within the Limit bounds.
 */
using Godot;

public class MainCamera : Camera2D
{
    [Signal]
    public delegate void MovedByInput();

    [Export] private Vector2 minZoom;
    [Export] private Vector2 maxZoom;

    [Export] private float moveSpeedWhenBuilding = 200;
    [Export] private float edgeMoveZone = 100;

    private Vector2 targetZoom;
    private Vector2 ScreenSize => GetViewportRect().Size;

    private static MainCamera self;
    private BuildController buildController;

    private bool buildCtrlEnabled;

    public override void _Ready()
    {
        self = this;
        buildController = BuildController.Instance;
        // Whether a BuildController exists is decided only once, here; without one, all the state
        // handling below is skipped.
        buildCtrlEnabled = IsInstanceValid(buildController);
        targetZoom = Zoom;
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        switch (InputManager.TouchCount)
        {
            case 0:
                // Lifting every finger ends a pan that had switched the controller to Moving.
                if (buildCtrlEnabled 
                    && buildController.State == PointerState.Moving)
                    buildController.State = PointerState.Normal;
                break;
            case 1:
                if (buildCtrlEnabled)
                {
                    // While building, a single finger places the building instead of panning.
                    if (buildController.State == PointerState.Building)
                        return;
                    else if (buildController.State == PointerState.Normal)
                    {
                        buildController.State = PointerState.Moving;
                    }
                }
                // The camera moves opposite to the finger so the map follows it, scaled by the
                // chase-speed setting.
                Position -= InputManager.GetFinger(0).Delta * GlobalData.CamChaseSpeed;
                EmitSignal(nameof(MovedByInput));
                RegulatePosition();
                break;
            case 2:
                var finger0 = InputManager.GetFinger(0);
                var finger1 = InputManager.GetFinger(1);
                // Finger distance before this event, rebuilt by subtracting each finger's delta
                // from its position.
                var moveDistance = (finger0.Position - finger0.Delta - finger1.Position + finger1.Delta).Length();
                // The ratio of new to old distance, minus one: spreading from 100 to 120 px gives
                // 0.2, which cuts a zoom of 1 to 0.8 at chase speed 1, a closer view.
                targetZoom -= targetZoom * ((finger0.Position - finger1.Position).Length() / moveDistance - 1) * GlobalData.CamChaseSpeed;
                targetZoom.x = Mathf.Clamp(targetZoom.x, minZoom.x, maxZoom.x);
                targetZoom.y = Mathf.Clamp(targetZoom.y, minZoom.y, maxZoom.y);
                break;
            default:
                break;
        }
    }

    public override void _Process(float delta)
    {
        // Closes 10% of the remaining gap per frame at chase speed 1, and snaps to the target once
        // the squared gap drops below 0.1.
        Zoom = Zoom.LinearInterpolate(targetZoom, 0.1f * GlobalData.CamChaseSpeed);
        if ((Zoom - targetZoom).LengthSquared() < 0.1f)
        {
            Zoom = targetZoom;
        }

        if (buildCtrlEnabled 
            && buildController.State == PointerState.Building
            && InputManager.TouchCount == 1)
        {
            var finger = InputManager.GetFinger(0);

            // A finger over UI does not scroll the view.
            if (finger.OnUI)
                return;

            var touchPos = finger.Position;

            // Each edge zone scrolls the camera at moveSpeedWhenBuilding px per second and
            // re-places the shadow, since the world point under the still finger has moved.
            if (touchPos.x < edgeMoveZone)
            {
                Position += Vector2.Left * delta * moveSpeedWhenBuilding;
                buildController.PlaceShadow(touchPos);
            }
            if (touchPos.y < edgeMoveZone)
            {
                Position += Vector2.Up * delta * moveSpeedWhenBuilding;
                buildController.PlaceShadow(touchPos);
            }
            if (touchPos.x > ScreenSize.x - edgeMoveZone)
            {
                Position += Vector2.Right * delta * moveSpeedWhenBuilding;
                buildController.PlaceShadow(touchPos);
            }
            if (touchPos.y > ScreenSize.y - edgeMoveZone)
            {
                Position += Vector2.Down * delta * moveSpeedWhenBuilding;
                buildController.PlaceShadow(touchPos);
            }

            Position = Vector2.Right * Mathf.Clamp(Position.x, LimitLeft + ScreenSize.x * Zoom.x / 2, LimitRight - ScreenSize.x * Zoom.x / 2)
                 + Vector2.Down * Mathf.Clamp(Position.y, LimitTop + ScreenSize.y * Zoom.y / 2, LimitBottom - ScreenSize.y * Zoom.y / 2);
            RegulatePosition();
        }
    }

    public void SetTargetPos(Vector2 pos)
    {
        Position = pos;
        RegulatePosition();
    }

    /// <summary>
    /// The center stays half a zoomed screen from each limit, so a 1280 px wide screen at zoom 0.5
    /// lets x range from LimitLeft+320 to LimitRight-320.
    /// </summary>
    public void RegulatePosition()
    {
        Position = Vector2.Right * Mathf.Clamp(Position.x, LimitLeft + ScreenSize.x * Zoom.x / 2, LimitRight - ScreenSize.x * Zoom.x / 2)
                 + Vector2.Down * Mathf.Clamp(Position.y, LimitTop + ScreenSize.y * Zoom.y / 2, LimitBottom - ScreenSize.y * Zoom.y / 2);
    }

    public void Reset()
    {
        Position = Vector2.Zero;
    }

    /// <summary>
    /// Needs a readied MainCamera. The offset from the screen center is scaled by zoom and mapped
    /// through the camera's transform, so on a 1280x720 screen a tap at (1280, 360) with zoom 2
    /// lands 1280 px right of the camera.
    /// </summary>
    public static Vector2 ScreenToGlobal(Vector2 screenPos)
    {
        var v = screenPos - self.ScreenSize / 2;
        var zoom = self.Zoom;
        v.x *= zoom.x;
        v.y *= zoom.y;
        return self.ToGlobal(v);
    }
}
