/*
 * A checkbox bound to GlobalData.AutoShowUpdateLog: it loads the setting on ready and saves each
 * toggle immediately.
 */
using Godot;

public class UpdateLogSettingEntry : CheckSettingEntry {
    public override void _Ready() {
        base._Ready();
        check.Pressed = GlobalData.AutoShowUpdateLog;
    }

    protected override void OnChecked(bool isOn) {
        GlobalData.AutoShowUpdateLog = isOn;
        GlobalData.Save();
    }
}
