/*
 * Queue entry that runs its stored Action on Start; if the action throws, it logs a warning when
 * Log is set and finishes itself, then calls base Start.
 */
using System;
using Turbine.Logging;

public abstract class ActionPriorityQueueEntry : PriorityQueueEntry
{
    protected ActionPriorityQueueEntry()
    {
    }

    protected ILogger Log
    {
        get;
        set;
    }

    public Action action
    {
        get;
        set;
    }

    public override void Start()
    {
        try
        {
            action();
        }
        catch
        {
            if (Log != null)
            {
                Log.Warn("ActionPriorityQueueEntry - Finishing due to catch on try invoke");
            }

            Finish();
        }

        base.Start();
    }
}
