/*
 * Wraps an AnimationPlayer as a pooled effect. _Ready, and PoolInit through it, loads the pool
 * scene from packedScenePath. PoolRelease stops playback, and Start plays the animation named by
 * animationName.
 */
using Godot;

public class AnimationEffect : AnimationPlayer, IEffect {
    [Export(PropertyHint.File)] public string packedScenePath = "";
    [Export] public string animationName;
    [Export] private bool playOnAwake;
    private PackedScene packedScene;

    public PackedScene GetPoolScene() {
        return packedScene;
    }

    public void PoolInit() {
        _Ready();
    }

    public void PoolRelease() {
        Stop();
    }

    public override void _Ready() {
        if (packedScenePath != "") packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
    }

    public void Start() {
        Play(animationName);
    }
}
