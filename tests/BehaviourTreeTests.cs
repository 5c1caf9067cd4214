/*
 * Checks the behaviour-tree composites and decorators by running them on scripted leaves that log
 * their names and replay a fixed list of answers. Each test builds a small tree, runs it with a
 * zero or small delta, and compares the returned state with the log of leaves that ran. This pins
 * down the order of child calls and how many of them happen on each tick.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>The rules of the behaviour-tree library that the enemy AI runs on.</summary>
public class BehaviourTreeTests
{
    /// <summary>
    /// Each call logs the name and returns the next answer in the list, and the last answer repeats
    /// once the list is used up. So Leaf(log, "b", RUNNING, YES) gives RUNNING, then YES on every
    /// later tick. The counter i lives in the lambda, so every leaf keeps its own place.
    /// </summary>
    private static BTLeaf Leaf(List<string> log, string name, params BTState[] answers)
    {
        int i = 0;
        return new BTLeaf((n, d) =>
        {
            log.Add(name);
            return answers[System.Math.Min(i++, answers.Length - 1)];
        });
    }

    [Fact]
    public void SequenceAndSelectorRunEachChildOnceATickAndResumeARunningOne()
    {
        var log = new List<string>();
        // First tick: a says YES and b says RUNNING, so the sequence reports RUNNING and never
        // reaches c.
        var sequence = new BTSequence(Leaf(log, "a", BTState.YES), Leaf(log, "b", BTState.RUNNING, BTState.YES), Leaf(log, "c", BTState.NO));
        Assert.Equal(BTState.RUNNING, sequence.Run(0));
        Assert.Equal(new[] { "a", "b" }, log);
        // A resumed child that succeeds hands on to the children after it.
        Assert.Equal(BTState.NO, sequence.Run(0));
        Assert.Equal(new[] { "a", "b", "b", "c" }, log);
        // After the NO from c, the next tick starts again from a, and b's answers are now spent
        // down to YES.
        Assert.Equal(BTState.NO, sequence.Run(0));
        Assert.Equal(new[] { "a", "b", "b", "c", "a", "b", "c" }, log);

        log.Clear();
        var selector = new BTSelector(Leaf(log, "a", BTState.NO), Leaf(log, "b", BTState.YES), Leaf(log, "c", BTState.YES));
        Assert.Equal(BTState.YES, selector.Run(0));
        Assert.Equal(new[] { "a", "b" }, log);
        Assert.Equal(BTState.NO, new BTSelector(Leaf(log, "x", BTState.NO)).Run(0));

        log.Clear();
        // The selector resumes the running child a first, and only on its NO does it move on to b.
        var resumed = new BTSelector(Leaf(log, "a", BTState.RUNNING, BTState.NO), Leaf(log, "b", BTState.YES));
        Assert.Equal(BTState.RUNNING, resumed.Run(0));
        Assert.Equal(BTState.YES, resumed.Run(0));
        Assert.Equal(new[] { "a", "a", "b" }, log);
    }

    [Fact]
    public void RandomKeepsItsRunningChildAndProcessRunsChildrenInTurn()
    {
        var log = new List<string>();
        var random = new BTRandom(Leaf(log, "a", BTState.RUNNING, BTState.RUNNING, BTState.YES), Leaf(log, "b", BTState.RUNNING, BTState.RUNNING, BTState.YES));
        random.Run(0);
        random.Run(0);
        Assert.Equal(BTState.YES, random.Run(0));
        // Whichever child is picked first stays picked while it answers RUNNING, so only one name
        // appears in the log.
        Assert.Single(new HashSet<string>(log));

        log.Clear();
        var process = new BTProcess(Leaf(log, "a", BTState.YES), Leaf(log, "b", BTState.RUNNING, BTState.YES));
        // Unlike the sequence, the process runs one child per tick: a's YES gives RUNNING without
        // calling b, then b is called on the next two ticks.
        Assert.Equal(BTState.RUNNING, process.Run(0));
        Assert.Equal(BTState.RUNNING, process.Run(0));
        Assert.Equal(BTState.YES, process.Run(0));
        Assert.Equal(new[] { "a", "b", "b" }, log);

        var failing = new BTProcess(Leaf(log, "n", BTState.NO), Leaf(log, "never", BTState.YES));
        // A NO ends the process on every tick, and the child after it is never called.
        Assert.Equal(BTState.NO, failing.Run(0));
        Assert.Equal(BTState.NO, failing.Run(0));
        Assert.DoesNotContain("never", log);
    }

    [Fact]
    public void InverterWaitAndUtilsAnswerAsTheirNamesSay()
    {
        Assert.Equal(BTState.NO, new BTInveter(new BTLeaf((n, d) => BTState.YES)).Run(0));
        Assert.Equal(BTState.YES, new BTInveter(new BTLeaf((n, d) => BTState.NO)).Run(0));
        Assert.Equal(BTState.RUNNING, new BTInveter(new BTLeaf((n, d) => BTState.RUNNING)).Run(0));

        var wait = new BTWait(1);
        // The wait reports YES on the fourth 0.4 s tick, not the third, and the tick after that
        // starts counting again.
        Assert.Equal(BTState.RUNNING, wait.Run(0.4f));
        Assert.Equal(BTState.RUNNING, wait.Run(0.4f));
        Assert.Equal(BTState.RUNNING, wait.Run(0.4f));
        Assert.Equal(BTState.YES, wait.Run(0.4f));
        Assert.Equal(BTState.RUNNING, wait.Run(0.4f));

        Assert.Equal(BTState.YES, BTUtils.GetState(true));
        Assert.Equal(BTState.NO, BTUtils.GetState(false));
    }
}
