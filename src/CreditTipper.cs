/*
 * Shows its tip the first time the player's credit reaches creditBeyond, then disconnects so later
 * changes do nothing.
 */
using Godot;

public class CreditTipper : Tipper {
    [Export]
    public int creditBeyond;

    public override void _Ready() {
        // Without a game there is no player to watch, so it logs and never tips.
        if(!Game.IsValid()) {
            Log.E(this, "");
            return;
        }

        Game.Player.Connect("CreditChanged", this, nameof(OnCreditChanged));
    }

    private void OnCreditChanged(int credit) {
        if(credit >= creditBeyond) {
            Tip();
            Game.Player.Disconnect("CreditChanged", this, nameof(OnCreditChanged));
        }
    }
}
