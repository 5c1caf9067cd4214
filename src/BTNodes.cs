/*
 * Behaviour-tree composite nodes that run their children on each tick and report YES, NO or
 * RUNNING. Sequence and selector resume at the child that last returned RUNNING. Random keeps its
 * chosen child until that child finishes. Process runs one queued child per call. The resumed
 * child is held in last, and each constructor installs its logic as mRunnable.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

public enum BTState
{
    YES,
    NO,
    RUNNING
}

/// <summary>
/// 序列(And)
/// </summary>
public class BTSequence : BTParent
{
    public BTSequence(params BTNode[] children) : base(children)
    {
        // The running child is rerun first and the scan goes on after it, so earlier children are
        // not re-evaluated. For example, with A, B, C and B still running, a YES from B then runs
        // only C.
        mRunnable = (node, delta) =>
        {
            int next = 0;
            if (last != null)
            {
                BTState lastState = last.Run(delta);
                next = mChildren.IndexOf(last) + 1;
                if (lastState != BTState.RUNNING)
                {
                    // Once the child finishes, last is cleared so a later tick starts again from
                    // the first child.
                    last = null;
                }
                if (lastState != BTState.YES)
                    return lastState;
            }
            foreach (BTNode c in mChildren.GetRange(next, mChildren.Count - next))
            {
                var state = c.Run(delta);
                if (state == BTState.RUNNING)
                {
                    last = c;
                    return BTState.RUNNING;
                }
                if (state == BTState.NO)
                {
                    return BTState.NO;
                }
            }
            return BTState.YES;
        };
    }
}
/// <summary>
/// 选择(OR)
/// </summary>
public class BTSelector : BTParent
{
    public BTSelector(params BTNode[] children) : base(children)
    {
        // Mirrors the sequence: it resumes the running child, scans on only past a NO, and stops
        // at the first YES.
        mRunnable = (node, delta) =>
        {
            int next = 0;
            if (last != null)
            {
                var lastState = last.Run(delta);
                next = mChildren.IndexOf(last) + 1;
                if (lastState != BTState.RUNNING)
                {
                    last = null;
                }
                if (lastState != BTState.NO)
                    return lastState;
            }
            foreach (BTNode c in mChildren.GetRange(next, mChildren.Count - next))
            {
                var state = c.Run(delta);
                if (state == BTState.RUNNING)
                {
                    last = c;
                    return BTState.RUNNING;
                }
                if (state == BTState.YES)
                {
                    return BTState.YES;
                }
            }
            return BTState.NO;
        };
    }
}
/// <summary>
/// 随机
/// </summary>
public class BTRandom : BTParent
{
    public BTRandom(params BTNode[] children) : base(children)
    {
        mRunnable = (node, delta) =>
        {
            if (last != null)
            {
                var lastState = last.Run(delta);
                if (lastState != BTState.RUNNING)
                {
                    last = null;
                }
                return lastState;
            }
            // A new child is picked by Randi modulo the child count, and only when no earlier pick
            // is still RUNNING.
            BTNode ran = mChildren[(int)(GD.Randi() % (uint)mChildren.Count)];
            var state = ran.Run(delta);
            if (state == BTState.RUNNING)
            {
                last = ran;
            }
            return state;
        };
    }
}

/// <summary>
/// 轮询
/// </summary>
public class BTProcess : BTParent
{
    private Queue<BTNode> mQueue = new Queue<BTNode>();
    public BTProcess(params BTNode[] children) : base(children)
    {
        mRunnable = (BTNode node, float delta) =>
        {
            // An empty queue starts a new round, refilled with every child in order.
            if (mQueue.Count == 0)
            {
                mQueue = new Queue<BTNode>(mChildren);
            }
            // Only the front child runs on each call. RUNNING keeps it in front and YES moves on.
            // With A then B both YES, the calls return RUNNING, then YES, then refill.
            BTState state = mQueue.Peek().Run(delta);
            switch (state)
            {
                case BTState.YES:
                    mQueue.Dequeue();
                    break;
                case BTState.NO:
                    // Clearing on NO makes the next call restart from the first child.
                    mQueue.Clear();
                    return BTState.NO;
            }
            if (mQueue.Count == 0)
            {
                return BTState.YES;
            }
            else
            {
                return BTState.RUNNING;
            }
        };
    }
}
