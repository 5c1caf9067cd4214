/*
 * A button inside a ButtonGroup: pressing it selects its own ID, and every button in the group
 * reacts to the broadcast by tweening its tint.
 */
using Godot;

public class GroupButton : TextureButton {
    [Export]
    private string _ID;
    [Export]
    private Color _SelectedColor;
    [Export]
    private float _TweenLength = 0.1f;

    private ButtonGroup _Group;

    private Tween _Tween;

    public override void _Ready() {
        // The parent must be a ButtonGroup; otherwise it prints an error and stays unconnected.
        _Group = GetParentOrNull<ButtonGroup>();
        if(_Group == null) {
            GD.PrintErr("GroupButton的父节点必须是ButtonGroup!");
            return;
        }

        _Tween = GetNode<Tween>("Tween");

        _Group.Connect(nameof(ButtonGroup.ItemSelected), this, nameof(OnItemSelected));
        Connect("pressed", this, nameof(OnPressed));
    }

    private void OnPressed() {
        _Group.SelectItem(_ID);
    }

    private void OnItemSelected(string id) {
        // Stopping first keeps a quick reselect from overlapping an unfinished tint; the matching
        // button fades to _SelectedColor and all others to white.
        _Tween.StopAll();
        _Tween.InterpolateProperty(this, "modulate", null, _ID == id? _SelectedColor : Colors.White, _TweenLength, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        _Tween.Start();
    }
}
