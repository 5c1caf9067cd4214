/*
 * Draws a circle as a closed Line2D polyline and fades it in or out through an optional child
 * Tween. SetRange builds the points once, either in _Ready when initOnAwake is set or lazily on
 * the first Appear. Until then the line is fully transparent. isShowing keeps repeated Appear or
 * Disappear calls from restarting the fade.
 */
using Godot;

public class CircleLine : Line2D {

    [Export] public float radius;
    [Export] public int circleResolusion;
    [Export] public bool useGlobalCenter = true;
    [Export] public Vector2 globalCenter;
    [Export] public bool initOnAwake;

    private Tween tween;

    private bool isInited = false;
    private bool isShowing = false;

    public override void _Ready() {

        // GetNodeOrNull lets the node work without a Tween child. Appear then only pushes a
        // warning, and Disappear changes nothing visible.
        tween = GetNodeOrNull<Tween>("Tween");

        if (useGlobalCenter) GlobalPosition = globalCenter;

        if (initOnAwake) {
            SetRange(radius);
        } else {
            Modulate = Colors.Transparent;
        }
        
    }

    public void SetRange(float r) {
        // The extra slot closes the loop by repeating the first point. With circleResolusion 4 and
        // r 10 the points are about (-10,0), (0,-10), (10,0), (0,10) and again (-10,0).
        var points = new Vector2[circleResolusion + 1];
        for (int i = 0; i < circleResolusion; i++) {
            points[i] = Vector2.Left.Rotated(Mathf.Deg2Rad(360f * i / circleResolusion)) * r;
        }
        points[circleResolusion] = Vector2.Left * r;

        Points = points;
        isInited = true;
    }

    public void Appear() {
        Appear(radius);
    }

    public void Appear(float r) {
        // The radius matters only on the first call. Once points exist, a different r is ignored.
        if (!isInited) SetRange(r);
        if (isShowing) return;

        if (tween != null)
        {
            tween.StopAll();
            tween.InterpolateProperty(this, "modulate:a", 0, 1f, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
            tween.Start();
        } else {
            GD.PushWarning("CircleLine 缺少一个 Tween");
        }

        isShowing = true;
    }

    public void Appear(float maxBuildDistance, float cellSize) {
        Appear(maxBuildDistance * cellSize);
    }

    public void Disappear() {
        if (!isShowing) return;
        if (!IsInstanceValid(this)) return;
        isShowing = false;

        if (tween != null && tween.IsInsideTree()) {
            tween.StopAll();
            tween.InterpolateProperty(this, "modulate:a", 1f, 0, 0.2f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
            tween.Start();
        }
    }
}
