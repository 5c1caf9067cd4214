/*
 * Changes to the configured scene a set delay after a press, emitting OnChangeScene at press time,
 * before the delay runs.
 */
using Godot;

public class ChangeSceneButton : TextureButton {
    [Signal]
    public delegate void OnChangeScene();

    [Export(PropertyHint.File, "")]
    public string scene;
    [Export]
    public float delay;

    private float cd;
    private bool isStarted;

    public override void _Ready() {
        Connect("pressed", this, nameof(OnClicked));
    }

    public override void _Process(float delta) {
        if(!isStarted)
            return;

        // Pressing again restarts the countdown from delay; with delay 0 the change happens on the
        // next frame.
        cd -= delta;
        if(cd <= 0) {
            ChangeScene();
            isStarted = false;
        }
    }

    public void OnClicked() {
        cd = delay;
        isStarted = true;
        EmitSignal(nameof(OnChangeScene));
    }

    private void ChangeScene() {
        string s = scene;
        // The value "@last" goes to the path held by GlobalData, which SceneTracer records when a
        // scene is left.
        if(scene.BeginsWith("@") && scene.Substring(1) == "last") {
            s = GlobalData.GetLastScenePath();
        }
        GetTree().ChangeScene(s);
    }
}
