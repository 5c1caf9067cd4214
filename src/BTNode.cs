/*
 * Base of the behaviour tree. A node holds a runnable that receives the node itself and a time
 * delta, plus a list of children. Run only invokes that runnable, so subclasses change behaviour
 * by replacing mRunnable or overriding Run.
 */
using System.Collections.Generic;
using System;

public abstract class BTNode
{
    protected Func<BTNode,float,BTState> mRunnable;
    protected List<BTNode> mChildren;

    public BTNode(Func<BTNode, float, BTState> r,params BTNode[] children)
    {
        mRunnable = r;
        // The params array is copied into a new list, so passing no children gives an empty list,
        // not null.
        mChildren = new List<BTNode>(children);
    }

    public virtual BTState Run(float delta)
    {
        return mRunnable.Invoke(this, delta);
    }
}
