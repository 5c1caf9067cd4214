/*
 * A vertical list holding the Entry nodes of one category ID. It can create entries, drop entries
 * whose research state is off, and zero all cooldowns.
 */
using Godot;

public class EntryList : VBoxContainer
{
    [Export]
    public string ID { get; private set; }

    /// <summary>
    /// Static, so once any list clears cooldowns, every later entry in every list is created with
    /// cd 0.
    /// </summary>
    private static bool _ClearCD;

    public Entry AddEntry(PackedScene e, bool setToMaxCD = false)
    {
        Entry entry = e.Instance<Entry>();
        // Runs before AddChild, so ResetCD here only sets the timer.
        if (GameUI.Current.ClearCD)
            entry.cd = 0;
        else if (setToMaxCD)
            entry.ResetCD();

        AddChild(entry);
        if(_ClearCD)
        {
            entry.cd = 0;
            entry.ResetCD();
        }
        return entry;
    }

    public void CheckEntryValidity()
    {
        foreach (Node n in GetChildren())
        {
            if(n is Entry ee && !ResearchData.GetState(ee.id))
            {
                ee.QueueFree();
            }
        }
    }

    public void ClearAllCD()
    {
        _ClearCD = true;
        foreach(Node n in GetChildren())
        {
            if(n is Entry ee)
            {
                ee.cd = 0;
                ee.ResetCD();
            }
        }
    }
}
