/// <summary>
/// Decorator that runs its single child on every call and swaps YES and NO in the result, passing
/// RUNNING and any other state through unchanged. It reads mChildren[0], so it needs the child
/// passed to the constructor.
/// </summary>
public class BTInveter : BTDecorator
{
    public BTInveter(BTNode child) : base(child)
    {
        mRunnable = (node, delta) =>
        {
            var r = mChildren[0].Run(delta);
            switch (r)
            {
                case BTState.YES:
                    r = BTState.NO;
                    break;
                case BTState.NO:
                    r = BTState.YES;
                    break;
                default:
                    break;
            }
            return r;
        };
    }
}
