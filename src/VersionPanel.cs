using Godot;

public class VersionPanel : ShowableUI {
    public override void _Ready() {
        base._Ready();
        if(9 != GlobalData.LastVersionCode && GlobalData.AutoShowUpdateLog) {
            Appear();
        }
    }
}
