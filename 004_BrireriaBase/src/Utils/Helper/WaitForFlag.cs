/*
 * These are blocking pollers that sleep a fixed step and then check shared flags, giving up after
 * a fixed number of tries. The defaults are 100 ms times 100 tries, about ten seconds. The array
 * and list forms wait until every element is 1. The key forms read the flag through ref on each
 * poll and return true when it reaches the key, but return false at once if it has passed the key.
 */
using System.Collections.Generic;
using System.Threading;

namespace Brireria.Base.Utils.Helper;

public static class WaitForFlag
{
    private static readonly int AsynchronousWaitingStep = 100;
    private static readonly int AsynchronousWaitingTimes = 100;

    /// <summary>
    /// The caller's array is read on each poll, so elements set elsewhere are seen; succeeds once
    /// all are 1.
    /// </summary>
    public static bool WaitForSomeFlag(int[] flags)
    {
        var i = 0;
        for (; i < AsynchronousWaitingTimes; i++)
        {
            // Sleeping before the first check means even an already-set flag costs one step.
            Thread.Sleep(AsynchronousWaitingStep);
            var isWait = false;
            // An empty array has nothing to wait for, so it succeeds after the first sleep.
            foreach (var flag in flags)
            {
                if (flag != 1)
                    isWait = true;
            }

            if (!isWait)
                return true;
        }

        return false;
    }

    public static bool WaitForSomeFlagNoDoEvents(int key, ref int flag, int asynchronousWaitingStep = 100, int asynchronousWaitingTimes = 100)
    {
        var i = 0;
        for (; i < asynchronousWaitingTimes; i++)
        {
            Thread.Sleep(asynchronousWaitingStep);
            if (flag == key)
                return true;
            // Flags are treated as advancing counters: key 2 with flag 3 fails at once instead of
            // waiting.
            if (flag > key)
                return false;
        }

        return false;
    }

    public static bool WaitForSomeFlag(int key, ref int flag, int asynchronousWaitingStep = 100, int asynchronousWaitingTimes = 100)
    {
        var i = 0;
        for (; i < asynchronousWaitingTimes; i++)
        {
            Thread.Sleep(asynchronousWaitingStep);
            if (flag == key)
                return true;
            if (flag > key)
                return false;
        }

        return false;
    }

    /// <summary>
    /// Both values are read through ref, so the target may itself change while waiting.
    /// </summary>
    public static bool WaitForSomeFlag(ref int key, ref int flag, int asynchronousWaitingStep = 100, int asynchronousWaitingTimes = 100)
    {
        var i = 0;
        for (; i < asynchronousWaitingTimes; i++)
        {
            Thread.Sleep(asynchronousWaitingStep);
            if (flag == key)
                return true;
            if (flag > key)
                return false;
        }

        return false;
    }

    public static bool WaitForSomeFlag(int key, ref int flag)

    {
        var i = 0;
        for (; i < AsynchronousWaitingTimes; i++)
        {
            Thread.Sleep(AsynchronousWaitingStep);
            if (flag == key)
                return true;
            if (flag > key)
                return false;
        }

        return false;
    }

    public static bool WaitForSomeFlag(ref int flag, int key = 1)
    {
        // The argument order is swapped to reach the key overload with default timing.
        return WaitForSomeFlag(key, ref flag);
    }

    public static bool WaitForSomeFlag(ref List<int> flags)

    {
        var i = 0;
        for (; i < AsynchronousWaitingTimes; i++)
        {
            Thread.Sleep(AsynchronousWaitingStep);

            var isWait = false;
            foreach (var flag in flags)
            {
                if (flag != 1)
                    isWait = true;
            }
            if (!isWait)
                return true;
        }

        return false;
    }
}
