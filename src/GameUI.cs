/*
 * Publishes static references to the main UI parts for other nodes to use and binds the credit
 * counter to the player's credit. It also applies the scene's exported flags for research validity
 * checks and cooldown clearing.
 */
using Godot;

public class GameUI : Control
{
    public static GameUI Current { get; private set; }
    public static ColorRect RightPanel { get; private set; }
    public static LeftPanel LeftPanel { get; private set; }
    public static TipPanel TipPanel { get; private set; }
    public static Counter CreditCounter { get; private set; }
    public static EntryMenu EntryMenu { get; private set; }
    public static ScrollContainer EntryScroll { get; private set; }

    [Export]
    public bool CheckValidity { get; private set; } = true;
    [Export]
    public bool ClearCD { get; private set; }

    public override void _Ready()
	{
        Init();
	}

    private void Init()
    {
        // Each GameUI that becomes ready overwrites all of these statics.
        Current = this;

        RightPanel = GetNode<ColorRect>("RightPanel");
        LeftPanel = GetNode<LeftPanel>("LeftPanel");
        TipPanel = GetNode<TipPanel>("TipPanel");
        CreditCounter = GetNode<Counter>("RightPanel/VBox/Credit/Count");
        EntryMenu = GetNode<EntryMenu>("RightPanel/VBox/EntryMenu");
        EntryScroll = GetNode<ScrollContainer>("RightPanel/VBox/EntryMenu/Scroll");

        Game.Player.Connect("CreditChanged", CreditCounter, nameof(CreditCounter.OnCountChanged));
        // Shows the current credit right away, since the signal fires only on later changes.
        CreditCounter.OnCountChanged(Game.Player.GetCredit());

        // With checks on, the menu frees entries whose research state is off. With checks off, the
        // left panel is told to skip its own check.
        if (!CheckValidity)
            LeftPanel.CheckValidity = false;
        else
            EntryMenu.CheckValidity();

        if (ClearCD)
            EntryMenu.ClearCD();
    }
}
