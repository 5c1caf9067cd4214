/*
 * Appears when the version code differs from the last recorded one and automatic display of the
 * update log is on.
 */
using Godot;

public class VersionPanel : ShowableUI {
    public override void _Ready() {
        base._Ready();
        if(GlobalData.VERSION_CODE != GlobalData.LastVersionCode && GlobalData.AutoShowUpdateLog) {
            Appear();
        }
    }
}
