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
            // The entry finishes only once the returned promise succeeds. If the promise fails,
            // Finish is never called from here.
            func().Then(() =>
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
