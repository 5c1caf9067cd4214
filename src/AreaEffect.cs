/*
 * Fades a sprite from opaque to transparent over duration as a pooled effect. On every reuse,
 * PoolInit shows the sprite and queues the fade on the child Tween; with playOnAwake it also
 * starts the fade deferred. When the tween completes, OnEnd hands the node back to the pool if
 * destroyOnEnd is set.
 */
using Godot;

public class AreaEffect : Sprite, IEffect {

    [Export(PropertyHint.File)] public string packedScenePath = "";
    [Export] public bool playOnAwake;
    [Export] public bool destroyOnEnd;
    [Export] public float duration;

    private Tween tween;
    private PackedScene packedScene;
    private bool inited = false;

    public PackedScene GetPoolScene() {
        return packedScene;
    }

    public void PoolInit() {
        _Ready();
        Visible = true;

        tween.InterpolateProperty(this, "modulate:a", 1, 0, duration, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        
        if (playOnAwake) CallDeferred(nameof(Start));
    }

    public void PoolRelease() {
        Visible = false;
    }

    public override void _Ready() {
        // PoolInit calls _Ready on every reuse. Without this guard, each reuse would fetch the
        // Tween again and connect tween_all_completed to OnEnd once more.
        if (inited) return;

        tween = GetNode<Tween>("Tween");
        tween.Connect("tween_all_completed", this, nameof(OnEnd));

        if (packedScenePath != "") packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);

        inited = true;
    }

    public void OnEnd() {
        if (destroyOnEnd) Pool.Release(this);
    }

    public void Start() {
        tween.Start();
    }

}
