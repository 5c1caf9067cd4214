/*
 * Holds the selected ID for a set of buttons and broadcasts each selection through ItemSelected.
 */
using Godot;

public class ButtonGroup : Control {
    [Signal]
    public delegate void ItemSelected(string id);

    [Export]
    private string _SelectedID;

    public override void _Ready() {
        // Re-emits the exported starting ID so child buttons, which are ready before their parent,
        // show it.
        SelectItem(_SelectedID);
    }

    public void SelectItem(string id) {
        // Emitted before the field updates, so a handler calling GetSelectedID still sees the
        // previous ID.
        EmitSignal(nameof(ItemSelected), id);
        _SelectedID = id;
    }

    public string GetSelectedID() {
        return _SelectedID;
    }
}
