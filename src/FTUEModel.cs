/*
 * Service that holds FTUE progress: the current sequence, the module index, a completion flag in
 * PlayerPrefs, and a deferred that FTUEManager resolves once its scene is ready. UpdateFTUEStatus
 * loads the sequence and module from prefs when the FTUE is not complete, falling back to the
 * default sequence. Finish clears the sequence, sets the flag, shows the manager's loading screen
 * and raises FTUECompleted. Current looks the service up again on each access.
 */
using System;
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

[Service]
public partial class FTUEModel : NotificationObject
{
    private ILogger log;
    private ILogger Log
    {
        get
        {
            if (log == null)
            {
                log = LogManager.GetLogger<FTUEModel>();
            }
            return log;
        }
    }

    public event EventHandler<EventArgs> FTUECompleted;

    private int currentModule;
    private GameShared.FTUESequence currentSequence;

    protected ICommand finishCommand;
    
    private Deferred ftueStarted = new Deferred();

    public static FTUEModel Current
    {
        get
        {
            return ServiceProvider.Current.GetRequiredService<FTUEModel>();
        }
    }

    public bool IsFTUEComplete
    {
        get
        {
            // A missing key reads as 0, so a fresh install counts as not complete.
            return PlayerPrefs.GetInt("FTUEComplete") != 0;
        }
    }

    public IPromise FTUEStartedPromise
    {
        get
        {
            return this.ftueStarted.Promise;
        }
    }

    public void FTUEStarted()
    {
        this.ftueStarted.Succeed();
    }

    public int CurrentModule
    {
        get
        {
            return this.currentModule;
        }
        set
        {
            // With 4 modules, setting 4 finishes the FTUE instead of storing the value, while
            // setting 3 stores it.
            if (value >= this.CurrentSequence.Modules.Count)
            {
                this.Finish();
            }
            else
            {
                this.SetProperty(ref this.currentModule, value);
            }
        }
    }

    public GameShared.FTUESequence CurrentSequence
    {
        get
        {
            return this.currentSequence;
        }
        private set
        {
            // A new sequence resets the module to 0 through the CurrentModule setter, which checks
            // against the new sequence's module count.
            if (this.SetProperty(ref this.currentSequence, value))
            {
                this.CurrentModule = 0;
            }
        }
    }

    public void UpdateFTUEStatus()
    {
        if (PlayerPrefs.GetInt("FTUEComplete") == 0)
        {
            string ftueSequenceString = PlayerPrefs.GetString("FTUESequence");
            
            if (string.IsNullOrEmpty(ftueSequenceString))
            {
                this.CurrentSequence = this.GetDefaultSequence();
            }
            else
            {   
                // The saved sequence name is turned into a DataID and cast to long for the table
                // lookup.
                this.CurrentSequence = StaticDataProvider.Get<FTUESequenceTable>().Get((long)DataID.GetOrCreate(ftueSequenceString));
            }

            // This runs after the sequence setter has reset the module to 0, and it overwrites
            // that with the saved module. Writing the field directly skips the range check and the
            // change notification, and a missing key gives 0.
            this.currentModule = PlayerPrefs.GetInt("FTUEModule");
        }
    }

    public void Reset()
    {
        this.CurrentSequence = GetDefaultSequence();
        ClearFTUEProgress();
    }

    public void ClearFTUEProgress()
    {
        PlayerPrefs.SetInt("FTUEComplete", 0);        
    }

    public void Finish()
    {
        // The field is written directly, so nothing is notified and CurrentModule keeps its old
        // value.
        this.currentSequence = null;
        PlayerPrefs.SetInt("FTUEComplete", 1);
        // Needs a live FTUEManager.Current.
        FTUEManager.Current.LoadingScreen.SetActive(true);
        if (this.FTUECompleted != null)
        {
            this.FTUECompleted(this, EventArgs.Empty);
        }
    }

    public ICommand FinishCommand
    {
        get
        {
            if (this.finishCommand == null)
            {
                this.finishCommand = new RelayCommand((arg) =>
                {
                    this.Finish();
                });
            }
            return this.finishCommand;
        }
    }
}
