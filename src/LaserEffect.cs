/*
 * Tween that animates its parent's alpha as soon as it is ready. BlinkAlpha repeats a val1 to val2
 * ramp followed by a reverse ramp delayed by deltaTime. Fade runs one ramp, and OnRelease plays it
 * back.
 */
using Godot;

public class LaserEffect : Tween {
    public enum AnimateType { BlinkAlpha, Fade }

    [Export] public AnimateType type = AnimateType.BlinkAlpha;
    [Export] public float deltaTime;
    [Export] public float val1, val2;

    public override void _Ready() {
        
        switch (type) {
            case AnimateType.BlinkAlpha:
                Repeat = true;
                InterpolateProperty(GetParent(), "modulate:a", val1, val2, deltaTime, TransitionType.Linear, EaseType.InOut, 0);
                // The delay of deltaTime chains this ramp after the first one. With val1 1, val2
                // 0.2 and deltaTime 0.1, alpha reaches 0.2 at 0.1 s and 1 at 0.2 s, then the cycle
                // repeats.
                InterpolateProperty(GetParent(), "modulate:a", val2, val1, deltaTime, TransitionType.Linear, EaseType.InOut, deltaTime);
                Start();
                break;
            case AnimateType.Fade:
                Repeat = false;
                InterpolateProperty(GetParent(), "modulate:a", val1, val2, deltaTime, TransitionType.Linear, EaseType.InOut, 0);
                Start();
                break;
            default:
                break;
        }
    }
    
    public void OnRelease() {
        if (type == AnimateType.Fade) {
            StopAll();
            InterpolateProperty(GetParent(), "modulate:a", val2, val1, deltaTime, TransitionType.Linear, EaseType.InOut, 0);
            Start();
        }
    }
}
