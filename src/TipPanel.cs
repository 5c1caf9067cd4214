/*
 * Slides queued tip messages in from the left edge, one at a time, and pins the panel to the
 * bottom of the viewport. The static MakeText reaches the instance set in _EnterTree, and
 * _MakeText enqueues text and starts the cycle when idle. Appear schedules its own Disappear, and
 * Disappear shows the next queued text after sliding out.
 */
using Godot;
using System;
using System.Collections.Generic;

public class TipPanel : PanelContainer {
    public static TipPanel Instance;

    [Export(PropertyHint.MultilineText, "")]
    public string tip;
    [Export]
    private float tipLength = 5;
    [Export]
    private float animLength = 0.2f;
    [Export]
    public bool showOnAwake;

    private Queue<string> tipQueue = new Queue<string>();
    private Tween tween;
    private HBoxContainer content;
    private Label label;

    private float marginTop;
    private float marginBottom;

    private bool isShowing;

    public override void _EnterTree() {
        Instance = this;
    }

    public override void _Ready() {
        tween = GetNode<Tween>("Tween");
        content = GetNode<HBoxContainer>("H");
        label = GetNode<Label>("H/Text");
        // Starts one width off-screen to the left, matching the slide-in start.
        RectPosition += Vector2.Left * RectSize.x;

        StyleBoxFlat style = GetStylebox("panel", "") as StyleBoxFlat;
        marginTop = style.ContentMarginTop;
        marginBottom = style.ContentMarginBottom;

        if(showOnAwake) {
            _MakeText(tip);
        }
    }

    public static void MakeText(string text) {
        Instance._MakeText(text);
    }

    private void _MakeText(string text) {
        tipQueue.Enqueue(text);

        // While a tip is up or still sliding out, the text waits in the queue and Disappear picks
        // it up.
        if(!isShowing && !tween.IsActive()) {
            SetText(tipQueue.Dequeue());
            Appear();
        }
    }

    public void Appear() {
        if(isShowing)
            return;

        isShowing = true;

        tween.StopAll();
        tween.InterpolateProperty(this, "rect_position:x", -RectSize.x, 0, animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        // The hide callback counts from the slide start: with tipLength 5 and animLength 0.2 the
        // tip is fully in at 0.2 s and starts leaving at 5 s.
        tween.InterpolateCallback(this, tipLength, nameof(Disappear));
        // Sizes the panel to label height plus the style margins and aligns its bottom with the
        // viewport's, 0.01 s after the slide starts.
        tween.InterpolateCallback(this, 0.01f, nameof(RegulatePosition));
        tween.Start();
    }

    public async void Disappear() {
        if(!isShowing)
            return;

        isShowing = false;

        tween.StopAll();
        tween.InterpolateProperty(this, "rect_position:x", 0, -RectSize.x, animLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();

        // Waits out the slide-out before dequeuing the next text.
        await AsyncUtils.Delay(animLength);

        if(tipQueue.Count > 0) {
            SetText(tipQueue.Dequeue());
            Appear();
        }
    }

    private void SetText(string t) {
        label.Text = t;
    }

    private void RegulatePosition() {
        RectSize = new Vector2(RectSize.x, label.RectSize.y + marginTop + marginBottom);
        RectPosition = Vector2.Right * RectPosition.x + Vector2.Down * (GetViewportRect().Size.y - RectSize.y);
    }
}
