/*
 * Tips once the progress value under progressKey reaches targetValue.
 */
using Godot;

public class ProgressTipper : Tipper {
    [Export]
    private string progressKey;
    [Export]
    private int targetValue;

    public override void _Ready() {
        // If already reached at ready, it tips at once and never subscribes.
        if(ProgressData.GetProgress(progressKey) >= targetValue) {
            Tip();
            return;
        }
        ProgressData.Listen(this, nameof(OnProgressChanged));
    }

    public override void _ExitTree() {
        ProgressData.Unlisten(this, nameof(OnProgressChanged));
    }

    private void OnProgressChanged(string key, int value) {
        // Ignores other keys and lower values; after tipping it unsubscribes, and _ExitTree also
        // unsubscribes in case it never fired.
        if(key != progressKey || value < targetValue)
            return;
        Tip();
        ProgressData.Unlisten(this, nameof(OnProgressChanged));
    }
}
