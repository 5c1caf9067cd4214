/// <summary>
/// Base for single-child nodes. Its default runnable ignores the child and returns YES until a
/// subclass replaces mRunnable.
/// </summary>
public class BTDecorator : BTNode
{
    public BTDecorator(BTNode child):base(
        (node,delta)=>BTState.YES,child)
    {

    }

}
