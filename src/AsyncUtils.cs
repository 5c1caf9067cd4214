/*
 * Wraps Task.Delay so a caller can await a delay given as a float number of seconds.
 */
using System;
using System.Threading.Tasks;

public static class AsyncUtils
{

    public static Task Delay(float seconds)
    {
       return Task.Delay(TimeSpan.FromSeconds(seconds));
    }

}
