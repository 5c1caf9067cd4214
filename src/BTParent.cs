/// <summary>
/// Abstract base for multi-child nodes, with a default runnable that returns YES and a field for
/// the last child.
/// </summary>
public abstract class BTParent : BTNode
{
    protected BTNode last;
    public BTParent(params BTNode[] children) : base((node,delta)=>BTState.YES,children)
    {

    }
}
