/*
 * Particle emitter that can run as a pooled effect. While the emitter is alive, _Process adds the
 * elapsed time to timer. Once timer reaches Lifetime, the emitter is marked dead; with
 * selfDestruction it returns to the pool when a scene path is set, or is freed otherwise. Start
 * revives it and restarts it and its direct Particles2D children.
 */
using Godot;

public class ParticleEffect : Particles2D,IEffect {

    [Export(PropertyHint.File)] public string packedScenePath = "";
    [Export] public bool selfDestruction;
    [Export] public bool playOnAwake;
    private float timer;
    private bool isAlive = true;

    private PackedScene packedScene;

    public PackedScene GetPoolScene() {
        return packedScene;
    }

    public void PoolInit() {
        Visible = true;
        timer = 0;
        if (playOnAwake) Start();
    }

    public void PoolRelease() {
        Visible = false;
        isAlive = false;
    }

    public override void _Ready() {
        Visible = true;
        if (packedScenePath != "") packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
        if (playOnAwake) Start();
    }

    public override void _Process(float delta) {
        if (timer < Lifetime) {
            if (isAlive) timer += delta;
        }
        else {
            // Resetting here lets the next Start run a full Lifetime before expiring again.
            timer = 0;
            isAlive = false;
            if (selfDestruction) {
                if (packedScenePath != "") Pool.Release(this);
                else QueueFree();
            }
        }
    }

    public void Start() {
        isAlive = true;
        Restart();

        foreach (var item in GetChildren()) {
            if (item is Particles2D p)
                p.Restart();
        }
    }
}
