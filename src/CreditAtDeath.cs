/*
 * Adds its credit to the player whenever the node leaves the tree while a game is running.
 */
using Godot;

public class CreditAtDeath : Node2D {
    [Export]
    public int credit;

    public override void _ExitTree() {
        if(Game.IsValid()) {
            Game.Player.AddCredit(credit);
        }
    }
}
