using Godot;

/// <summary>
/// Tip sends the tip text to TipPanel. When once is set, it only does so if TipData has not
/// recorded id, and marks id afterwards so it never repeats.
/// </summary>
public class Tipper : Node {
    [Export]
    private string id;
    [Export(PropertyHint.MultilineText, "")]
    private string tip;
    [Export]
    private bool once = true;

    protected void Tip() {
        if(!once || !TipData.IsTipped(id)) {
            TipPanel.MakeText(tip);
            if(once) {
                TipData.SetTipped(id);
            }
        }
    }
}
