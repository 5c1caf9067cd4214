/*
 * Runs a scene change when the button is pressed, after waiting `delay` seconds counted down in
 * `_Process`. It emits `OnChangeScene` as soon as it is clicked.
 */
using Godot;

public class Btn_ChangeScene : TextureButton
{
	[Export(PropertyHint.File)]
	public string scene;
	[Export()]
	public float delay;

	float cd;
	bool isStarted;

	[Signal]
	public delegate void OnChangeScene();

	public override void _Ready()
	{
		Connect("pressed", this, nameof(OnClicked));
	}

	public override void _Process(float delta)
	{
		if (!isStarted)
			return;

		cd -= delta;
		if (cd <= 0)
		{
			ChangeScene();
			isStarted = false;
		}
	}

	public void OnClicked()
	{
		cd = delay;
		isStarted = true;
		EmitSignal(nameof(OnChangeScene));
	}

	void ChangeScene()
	{
		var dst = scene;
		// A `scene` value of exactly "@last" goes back to the path that `GlobalData` stored as the
		// last scene.
		if (scene.BeginsWith("@") && scene.Substring(1) == "last")
			dst = GlobalData.GetLastScenePath();
		
		GetTree().ChangeScene(dst);
	}

}
