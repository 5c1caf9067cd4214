/*
 * Pooled container effect. PoolInit shows the node and reloads its pool scene. Start forwards only
 * to direct children that implement IEffect; deeper nodes are reached only if such a child
 * forwards further.
 */
using Godot;

public class EffectGroup : Node2D, IEffect {

    [Export(PropertyHint.File)] public string packedScenePath = "";
    private PackedScene packedScene;

    public PackedScene GetPoolScene() {
        return packedScene;
    }

    public void PoolInit() {
        Visible = true;
        _Ready();
    }

    public void PoolRelease() {
        Visible = false;
    }

    public override void _Ready() {
        if (packedScenePath != "") packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
    }

    public void Start() {
        foreach (var item in GetChildren()) {
            if (item is IEffect effect)
                effect.Start();
        }
    }
}
