/*
 * On ready, unlocks the host level mark when the level named by requiredLevelID is stored as
 * passed, which chains level progression.
 */
using Godot;

public class LevelChecker : Component<LevelMark> 
{
    [Export] private string requiredLevelID;


    public override void _Ready()
    {
        if (LevelData.GetState(requiredLevelID) == LevelState.Passed)
        {
            LevelData.Unlock(Host.ID);
        }
    }
}
