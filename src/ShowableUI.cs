/*
 * Fades a control in and out with its Tween and signals each change. isShowing, seeded from
 * Visible, is the logical state: it flips at once on each call, and repeated calls in the same
 * direction are ignored. Disappear hides the node only after the fade, and only if no Appear came
 * in meanwhile.
 */
using Godot;
using System;


public class ShowableUI : Control {
    [Signal]
    public delegate void Appeared();
    [Signal]
    public delegate void Disappearing();
    [Signal]
    public delegate void Disappeared();

    [Export]
    public float delay;
    [Export]
    public float animateSpeed;
    protected Tween tween;
    protected bool isShowing;

    public override void _Ready() {
        tween = GetNode<Tween>("Tween");
        isShowing = Visible;
    }

    public void Appear() {
        Appear(delay);
    }

    public virtual void Appear(float delay) {
        if(!IsInsideTree())
            return;

        if(isShowing)
            return;

        isShowing = true;

        tween.StopAll();
        // With a delay, the tween callback turns visibility on when the fade begins.
        if(delay != 0)
            tween.InterpolateCallback(this, delay, "set", "visible", true);
        else
            Visible = true;

        // Alpha goes 0 to 1 over animateSpeed seconds after delay; Appeared fires right away, not
        // when the fade ends.
        tween.InterpolateProperty(this, "modulate:a", 0, 1, animateSpeed, Tween.TransitionType.Linear, Tween.EaseType.InOut, delay);
        tween.Start();

        EmitSignal(nameof(Appeared));
    }

    public void Disappear() {
        Disappear(delay);
    }

    public virtual async void Disappear(float delay) {
        if(!isShowing)
            return;

        isShowing = false;

        tween.StopAll();
        tween.InterpolateProperty(this, "modulate:a", 1, 0, animateSpeed, Tween.TransitionType.Linear, Tween.EaseType.InOut, delay);
        tween.Start();

        EmitSignal(nameof(Disappearing));

        // Waits out delay plus fade; if Appear ran meanwhile, isShowing is true again and the node
        // stays visible.
        await AsyncUtils.Delay(animateSpeed + delay);

        if(isShowing)
            return;

        Visible = false;

        EmitSignal(nameof(Disappeared));
    }
}
