/*
 * Floating label for damage numbers, set up through chained calls that each return the same
 * instance. Start raises the label by upLength over duration and fades it during the second half.
 * It then returns the label to the pool through Release, and pooling only toggles visibility.
 */
using Godot;

public class DamageText : Label, IEffect {
	[Export(PropertyHint.File)] private string packedScenePath;
	
	[Export] public float upLength;
	[Export] public float duration;
	
	private Tween tween;
	private PackedScene packedScene;

	public override void _Ready() {
		tween = GetNode<Tween>("Tween");
		packedScene = ResourceLoader.Load<PackedScene>(packedScenePath);
    }

	public DamageText Content(object text) {
		Text = text.ToString();
		return this;
    }

	public DamageText Color(Color c) {
		Modulate = c;
		return this;
	}

	public DamageText Position(Vector2 position) {
		RectPosition = position;
		return this;
	}

	public DamageText Create(Node parent) {
		parent.AddChild(this);
		return this;
    }

	public void Start() {
		tween.StopAll();
		// The fade waits duration / 2 and then lasts duration / 2. With duration 1, the label is
		// opaque until 0.5 s and clear at 1 s.
		tween.InterpolateProperty(this, "modulate:a", 1, 0, duration / 2, Tween.TransitionType.Linear, Tween.EaseType.InOut, duration / 2);

		float y = RectPosition.y;
		tween.InterpolateProperty(this, "rect_position:y", null, y - upLength, duration, Tween.TransitionType.Linear, Tween.EaseType.InOut);
		tween.InterpolateCallback(this, duration, nameof(Release));
		tween.Start();
	}

	public void Release() {
		Pool.Release(this);
	}

	public PackedScene GetPoolScene() {
		return packedScene;
	}

	public void PoolInit() {
		Visible = true;
	}

	public void PoolRelease() {
		Visible = false;
	}
}
