/*
 * A setting row with a slider and an optional value label. The label is refreshed each frame and
 * again at drag end when the value changed; isDragging is true between drag_started and
 * drag_ended. The drag hooks and UpdateText are virtual, so subclasses can change them.
 */
using Godot;

public class SliderSettingEntry : SettingEntry {
    [Export]
    protected bool showValue = true;
    protected HSlider slider;
    protected Label valueText;

    protected bool isDragging;

    public override void _Ready() {
        base._Ready();
        slider = GetNode<HSlider>("HBox/Slider");
        valueText = GetNode<Label>("HBox/Value");

        slider.Connect("drag_started", this, nameof(OnDragStarted));
        slider.Connect("drag_ended", this, nameof(OnDragEnded));

        if(!showValue) {
            valueText.Visible = false;
        }
    }

    public override void _Process(float delta) {
        if(showValue) {
            UpdateText();
        }
    }

    protected virtual void OnDragStarted() {
        isDragging = true;
    }

    protected virtual void OnDragEnded(bool valueChanged) {
        isDragging = false;
        if(showValue && valueChanged) {
            UpdateText();
        }
    }

    protected virtual void UpdateText() {
        // Shows the raw slider value; overriding this changes the format.
        valueText.Text = $"{ slider.Value }";
    }
}
