/// <summary>
/// Unit component with a range circle; subclasses assign rangeLine in _Ready before ShowRange or
/// HideRange.
/// </summary>
public class RangedUnitComponent:UnitComponent
{
    protected CircleLine rangeLine;
    public virtual void ShowRange()
    {
        rangeLine.Appear();
    }

    public virtual void HideRange()
    {
        rangeLine.Disappear();
    }

    public CircleLine GetRangeLine()
    {
        return rangeLine;
    }
}
