/*
 * Overlays a copy of the parent sprite's texture and fades its alpha from maxAlpha to 0 over
 * duration, giving a brief flash. _Ready, rerun by PoolInit, copies the parent's current texture
 * and resets the scale. The parent must therefore be a Sprite, and the node needs a child Tween.
 */
using Godot;

public class FlashWhite : Sprite, IEffect {

    [Export(PropertyHint.File)] public string packedScenePath = "";
    [Export] public float maxAlpha = 0.3f;
    [Export] public float duration = 0.5f;

	private PackedScene packedScene;
    private Tween tween;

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
        var sprite = GetParent<Sprite>();
        if (packedScenePath != "") packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
        tween = GetNode<Tween>("Tween"); 
        Texture = sprite.Texture;
        Scale = Vector2.One;
    }

    public void Start() {
		tween.StopAll();
        tween.InterpolateProperty(this, "modulate:a", maxAlpha, 0, duration, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        tween.Start();
	}
}
