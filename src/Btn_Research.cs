/*
 * On ready, tints the research button yellow when stored research points reach the cheapest
 * available research cost; a stored cost of -1 skips the check.
 */
using Godot;

public class Btn_Research : ChangeSceneButton
{
    public override void _Ready()
    {
        base._Ready();
        if (GlobalData.MiniumResearchCost == -1)
        {
            return;
        }
        if (GlobalData.ResearchPoint >= GlobalData.MiniumResearchCost)
        {
            Modulate = Colors.Yellow;
        }
    }
}
