/*
 * Records its scene path as the last scene when it leaves the tree, for use by "@last" in
 * ChangeSceneButton.
 */
using Godot;

public class SceneTracer : Node {
    [Export(PropertyHint.File, "*.tscn")]
    public string currentScenePath;

    public override void _ExitTree() {
        GlobalData.SetLastScenePath(currentScenePath);
    }
}
