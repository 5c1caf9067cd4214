/// <summary>
/// Leaf that waits a fixed time. The first run starts the timer and returns RUNNING; later runs
/// subtract delta and return YES once the timer reaches zero, which also rearms it for the next
/// call. For length 1 and delta 0.4 the results are RUNNING, RUNNING (0.6), RUNNING (0.2), YES
/// (-0.2).
/// </summary>
public class BTWait : BTLeaf
{
    private float mTimer;
    private float mLength;
    private bool mIsTicking;

    public BTWait(float length) : base((a,b)=>BTState.YES)
    {
        mLength = length;
        mRunnable = (node, delta) =>
        {
            if (mIsTicking)
            {
                mTimer -= delta;
                if (mTimer <= 0)
                {
                    mIsTicking = false;
                    return BTState.YES;
                }
                return BTState.RUNNING;
            }

            mIsTicking = true;
            mTimer = mLength;
            return BTState.RUNNING;
        };
    }
}
