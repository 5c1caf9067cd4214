/*
 * Builds a two-step sample sequence. The first leaf counts its stored "i" up to 10 and reports
 * RUNNING on each of those calls, then reports YES; the second leaf writes text and reports YES.
 */
using System;

public class BTExample
{
    private BTSequence root = new BTSequence(
        new BTLeaf((node, delta) =>
        {
            BTLeaf l = node as BTLeaf;
            int i = l.Get("i", 0);
            if (i < 10)
            {
                i++;
                l.Set("i", i);
                return BTState.RUNNING;
            }
            // The counter is reset before YES, so the next pass through the sequence counts from
            // zero again.
            i = 0;
            l.Set("i", i);
            return BTState.YES;
        }),
        new BTLeaf((node, delta) =>
        {
            Console.Write("gg");
            return BTState.YES;
        }
    )
    );
}
