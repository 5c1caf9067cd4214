/// <summary>
/// Maps a boolean to YES or NO so it can be returned as a node result.
/// </summary>
public class BTUtils
{

    public static BTState GetState(bool state)
    {
        return state ? BTState.YES : BTState.NO;
    }
}
