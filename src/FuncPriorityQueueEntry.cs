using System;
using Turbine.Threading.Deferrable;

public abstract class FuncPriorityQueueEntry : PriorityQueueEntry
{
    protected FuncPriorityQueueEntry()
    {
    }

    public Func<IPromise> func
    {
        get;
        set;
    }

    public override void Start()
    {
        try
        {
            // The entry finishes once the returned promise completes, whether it succeeds or
            // fails.
            func().Always(ex =>
            {
                Finish();
            });
        }
        catch
        {
            Finish();
        }

        base.Start();
    }
}
