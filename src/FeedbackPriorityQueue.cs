/*
 * A priority queue, resolved from the service provider, that takes FeedbackPriority values in
 * place of raw ints and responds to resyncs. On resync, the running entry's ResyncAction decides
 * what happens. Cancel finishes the entry and lets the next valid entry start. Requeue finishes it
 * without starting another, reinserts it by its priority and runs the queue again. Any other value
 * leaves the running entry alone. The resync always succeeds at once and is marked non-critical.
 */
using System;
using GameClient;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

public class FeedbackPriorityQueue: GamePriorityQueue, IResyncable
{
    public static FeedbackPriorityQueue Current
    {
        get
        {
            return ServiceProvider.Current.GetRequiredService<FeedbackPriorityQueue>();
        }
    }

    public void AddActionPriorityQueueEntry<T>(Action action,FeedbackPriority priority, eGameMode gameMode = eGameMode.Invalid) where T: ActionPriorityQueueEntry, new()
    {
        // The enum value cast to int is the sort key, so lower FeedbackPriority values run first.
        this.AddActionPriorityQueueEntry<T>(action, (int)priority, gameMode);
    }

    public void AddFuncPriorityQueueEntry<T>(Func<IPromise> func,FeedbackPriority priority, eGameMode gameMode = eGameMode.Invalid) where T : FuncPriorityQueueEntry, new()
    {
        this.AddFuncPriorityQueueEntry<T>(func, (int)priority, gameMode);
    }

    #region IResyncable implementation
    
    public ResyncImportanceType ResyncImportance
    {
        get
        {
            return ResyncImportanceType.NonCritical;
        }
    }
    
    public IPromise Resync(ResyncReason reason)
    {
        if(this.currentlyRunningEntry != null)
        {
            switch(this.currentlyRunningEntry.ResyncAction)
            {
                case PriorityQueueEntry.ResyncActionType.Cancel:
                    this.FinishEntry(this.currentlyRunningEntry);
                    break;
                case PriorityQueueEntry.ResyncActionType.Requeue:
                    this.RequeueCurrentEntry();
                    break;
            }
        }

        return Promise.FromSuccess();
    }

    #endregion IResyncable implementation

    private void RequeueCurrentEntry()
    {
        // Saved first because FinishEntry clears currentlyRunningEntry, and the same object is
        // reinserted below.
        PriorityQueueEntry currentEntry = this.currentlyRunningEntry;
        
        //finish current entry w/o running the queue
        this.FinishEntry(this.currentlyRunningEntry, false);
        
        //re-add entry to list 
        this.AddEntryToQueue(currentEntry);

        this.RunQueue();
    }
}
