/*
 * Runs queued entries one at a time, lowest Priority value first and in arrival order within a
 * priority. Several events call RunQueue: adding an entry, finishing the current one, a completed
 * game mode transition, or the panel stack or panel queue becoming empty. RunQueue starts the
 * first entry in order whose IsValid returns true, and does nothing while one is running. A
 * started entry leaves the list and stays current until its OnFinished calls FinishEntry.
 * Initialize subscribes to the game mode and panel services and creates the logger, so it must run
 * before the queue is used.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using GameClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;

public class GamePriorityQueue : DisposableNotificationObject, IInitializeService
{
    /// <summary>
    /// Set only in Initialize; StartEntry's error path writes to it.
    /// </summary>
    protected ILogger log;
    /// <summary>
    /// The single entry in progress, or null; a running entry is no longer in priorityQueue.
    /// </summary>
    protected PriorityQueueEntry currentlyRunningEntry;
    /// <summary>
    /// Kept sorted by ascending Priority.
    /// </summary>
    protected List<PriorityQueueEntry> priorityQueue = new List<PriorityQueueEntry>();

    public GamePriorityQueue()
    {
    }

    /// <summary>
    /// Raised with a priority and the number of waiting entries at that priority after an add or a
    /// finish; the running entry is not counted.
    /// </summary>
    public event Action<int, int> PriorityQueuePriorityCountChanged;

    public PriorityQueueEntry CurrentlyRunningEntry { get { return this.currentlyRunningEntry; } }

    #region IInitializeService implementation

    public void Initialize()
    {
        GameModeManager.Current.GameModeTransitionComplete += this.OnGameModeTransitionComplete;
        PanelViewService.Current.PanelViewStack.PropertyChanged += this.PanelViewStack_PropertyChanged;
        PanelViewService.Current.PanelViewQueue.PropertyChanged += this.PanelViewQueue_PanelQueueChanged;
        log = Turbine.Logging.LogManager.GetLogger<GamePriorityQueue>();
    }

    #endregion

    #region Queue Actions

    public void AddActionPriorityQueueEntry<T>(Action action, int priority, eGameMode gameMode = eGameMode.Invalid) where T : ActionPriorityQueueEntry, new()
    {
        T entry = new T();
        entry.action = action;
        this.AddPriorityQueueEntry<T>(entry, priority, gameMode);
    }

    public void AddFuncPriorityQueueEntry<T>(Func<Turbine.Threading.Deferrable.IPromise> func, int priority, eGameMode gameMode = eGameMode.Invalid) where T : FuncPriorityQueueEntry, new()
    {
        T entry = new T();
        entry.func = func;
        this.AddPriorityQueueEntry<T>(entry, priority, gameMode);
    }

    /// <summary>
    /// Priority and GameMode are set before insertion, since AddEntryToQueue places the entry by
    /// Priority.
    /// </summary>
    protected void AddPriorityQueueEntry<T>(T entry, int priority, eGameMode gameMode = eGameMode.Invalid) where T : PriorityQueueEntry, new()
    {
        entry.Priority = priority;
        entry.GameMode = gameMode;
        this.AddEntryToQueue(entry);
    }

    public void AddEntryToQueue(PriorityQueueEntry entry)
    {
        bool inserted = false;
        // Inserts before the first entry with a larger Priority, so equal priorities keep arrival
        // order; with priorities 1, 2, 2, 5 queued, a new 2 goes in at index 3, before the 5.
        for (int i = 0; i < this.priorityQueue.Count; ++i)
        {
            if (entry.Priority < this.priorityQueue[i].Priority)
            {
                this.priorityQueue.Insert(i, entry);
                inserted = true;
                break;
            }
        }
        if (!inserted)
        {
            this.priorityQueue.Add(entry);
        }
        this.QueueChanged(entry);
        // Starts something at once if nothing is running and a valid entry is waiting.
        this.RunQueue();
    }

    protected void FinishEntry(PriorityQueueEntry entry)
    {
        this.FinishEntry(entry, true);
    }

    /// <summary>
    /// Ignores any entry other than the current one, so a repeated or late OnFinished does nothing;
    /// passing false for runQueue lets a caller reinsert the entry before the next one starts.
    /// </summary>
    protected void FinishEntry(PriorityQueueEntry entry, bool runQueue)
    {
        if (entry != currentlyRunningEntry)
        {
            return;
        }
        // Unhooked so this entry no longer reaches FinishEntry if it fires OnFinished again.
        entry.OnFinished -= FinishEntry;
        this.currentlyRunningEntry = null;
        this.QueueChanged(entry);

        if(runQueue)
        {
            RunQueue();
        }
    }

    /// <summary>
    /// Only reacts when the args are GameModeTransitionEventArgs; other args are ignored.
    /// </summary>
    protected void OnGameModeTransitionComplete(object sender, EventArgs args)
    {
        GameModeTransitionEventArgs gameModeTransitionEventArgs = args as GameModeTransitionEventArgs;
        if (gameModeTransitionEventArgs == null)
        {
            return;
        }
        this.RunQueue();
    }

    /// <summary>
    /// Re-runs the queue when the panel stack's current panel becomes Empty, giving entries that
    /// were skipped another chance.
    /// </summary>
    protected void PanelViewStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "CurrentPanelType")
        {
            if (PanelViewService.Current.PanelViewStack.CurrentPanelType == PanelType.Empty)
            {
                this.RunQueue();
            }
        }

    }

    protected void PanelViewQueue_PanelQueueChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "CurrentPanelType")
        {
            if (PanelViewService.Current.PanelViewQueue.CurrentPanelType == PanelType.Empty)
            {
                this.RunQueue();
            }
        }

    }

    /// <summary>
    /// Entries whose IsValid returns false are skipped but left in place; if none is valid, nothing
    /// starts until another trigger calls this again.
    /// </summary>
    protected void RunQueue()
    {
        if (this.currentlyRunningEntry != null)
        {
            return;
        }
        for (int i = 0; i < this.priorityQueue.Count; ++i)
        {
            if (this.priorityQueue[i].IsValid())
            {
                this.StartEntry(this.priorityQueue[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Marks the entry current and hooks OnFinished before Start, so an entry that finishes inside
    /// Start is handled; if Start throws, the error is logged and the entry finished, which moves
    /// on to the next entry.
    /// </summary>
    private void StartEntry(PriorityQueueEntry entry)
    {
        this.currentlyRunningEntry = entry;
        this.priorityQueue.Remove(entry);
        entry.OnFinished += FinishEntry;
        try
        {
            entry.Start();
        }
        catch
        {
            
            this.log.Error(string.Format("Failed to start priority queue entry {0}", entry.ToString()));
            this.FinishEntry(entry);
        }
        
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Only removes the game mode handler; any exception while doing so is swallowed.
    /// </summary>
    protected override void OnDisposed()
    {
        try
        {
            GameModeManager.Current.GameModeTransitionComplete -= this.OnGameModeTransitionComplete;
        }
        catch
        {
        }
    }

    #endregion Dispose

    #region Utils

    /// <summary>
    /// Reports the count for the changed entry's priority only.
    /// </summary>
    private void QueueChanged(PriorityQueueEntry entry)
    {
        if(this.PriorityQueuePriorityCountChanged != null)
        {
            int count = this.GetEntryCountForPriority(entry.Priority);
            this.PriorityQueuePriorityCountChanged(entry.Priority, count);
        }
    }

    #endregion

    #region Queue Info

    /// <summary>
    /// Counts waiting entries only, not the running one.
    /// </summary>
    public int GetEntryCountForAllPriorities()
    {
        return priorityQueue.Count;
    }

    public int GetEntryCountForPriority(int priority)
    {
        int count = 0;
        foreach (PriorityQueueEntry entry in this.priorityQueue)
        {
            if(entry.Priority == priority)
            {
                ++count;
            }
        }

        return count;
    }

    public bool IsCurrentlyRunningOfType<T>() where T : PriorityQueueEntry
    {
        return this.currentlyRunningEntry is T;
    }

    /// <summary>
    /// True only with nothing waiting and nothing running.
    /// </summary>
    public bool IsPriorityQueueEmpty()
    {
        return (this.priorityQueue.Count == 0 && this.currentlyRunningEntry == null);
    }
    #endregion
}
