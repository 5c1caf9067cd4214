/*
 * Random research-point pickup. On ready it becomes visible with the chance given by possibility.
 * Selecting the visible pickup adds amount points, saves, shows a random description with the
 * gain, then plays a collect effect before hiding.
 */
using Godot;
using System;

public class ResearchPointMark : SelectableArea 
{
    [Signal] private delegate void OnResearchPointAdded(string desc);
    [Export(PropertyHint.MultilineText)] private Godot.Collections.Array<string> descriptions;
    [Export] private float possibility = 0.3f;
    [Export] private int amount = 1;
    private Sprite sprite;
    private Sprite eff;
    private Particles2D clickedEff;


    public override void _Ready()
    {
        GD.Randomize();

        // Randf is in 0 to 1, so 0.3 shows the mark in about three of ten loads.
        Visible = GD.Randf() <= possibility;
        sprite = GetNode<Sprite>("Icon");
        eff = GetNode<Sprite>("Eff");
        clickedEff = GetNode<Particles2D>("GetEff");
    }


    public override void Select()
    {
        // The icon is hidden during the collect effect, so a second select before the node hides
        // is ignored.
        if (!Visible || !sprite.Visible)
            return;
        base.Select();
        GlobalData.ResearchPoint += amount;
        GlobalData.Save();
        // Randi modulo the count picks the index; for example, with 4 descriptions a roll of 10
        // picks index 2.
        TipPanel.MakeText(descriptions[(int)(GD.Randi() % descriptions.Count)] + "\n研究点数+" + amount.ToString());
        PlayClickedEff();
    }


    private async void PlayClickedEff()
    {
        sprite.Visible = false;
        eff.Visible = false;
        clickedEff.Restart();
        // Waits one particle lifetime before hiding the whole node, so the effect finishes first.
        await AsyncUtils.Delay(clickedEff.Lifetime);
        Visible = false;
    }
}
