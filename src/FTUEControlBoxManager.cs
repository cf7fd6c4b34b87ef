/*
 * Debug control box for the FTUE. On Awake it loads every sequence from the static sequence table
 * and selects the position of the model's default sequence. Setting SelectedIndex checks the index
 * against the dropdown option list and then passes the matching sequence to FTUEModel. SkipCommand
 * finishes the FTUE, and ResetCommand clears the completion flag and disconnects the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Unity;
using GameClient;
using GameShared;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ILogger = Turbine.Logging.ILogger;

public class FTUEControlBoxManager : NotificationMonoBehaviour
{
    private ILogger Log { get; set; }

    public static FTUEControlBoxManager Current;
    public bool Opened = false;

    private List<FTUESequence> sequences;
    private List<Dropdown.OptionData> fTUESequences;
    private int selectedIndex;
    private int module;

    private ICommand skipCommand;
    private ICommand resetCommand;

    void Awake()
    {
        Log = LogManager.GetLogger<FTUEControlBoxManager>();
        FTUEControlBoxManager.Current = this;

        this.Sequences = StaticDataProvider.Get<GameShared.FTUESequenceTable> ( ).Values.ToList ( );
        // IndexOf gives -1 when the default sequence is not in the table. The field is written
        // directly here, so the model is not told about this first selection, unlike a selection
        // made through the setter.
        this.selectedIndex = this.Sequences.IndexOf ( FTUEModel.Current.GetDefaultSequence ( ) );
    }

    public List<FTUESequence> Sequences
    {
        get { return this.sequences; }
        private set { this.sequences = value; }
    }

    public List<Dropdown.OptionData> FTUESequences
    {
        get { return this.fTUESequences; }
        set { this.SetProperty(ref this.fTUESequences, value, "FTUESequences"); }
    }

    public int SelectedIndex
    {
        get { return this.selectedIndex; }
        set
        {
            // The check runs against the option list, but the index is then used on Sequences, so
            // the two lists must line up by position. For example, with 3 options a value of 2
            // passes (3 >= 3) and a value of 3 is logged as missing.
            if (this.FTUESequences != null && this.FTUESequences.Count >= value+1)
            {
                this.SetProperty(ref this.selectedIndex, value, "SelectedIndex");

                ServiceProvider.Current.GetRequiredService<FTUEModel>().SetSequenceType(this.Sequences[this.selectedIndex]);
            }
            else
            {
                this.Log.Error("SelectedIndex: option is missing for SelectedIndex : {0}", value);
            }
        }
    }
    public int Module
    {
        get { return this.module; }
        set
        {
            this.SetProperty(ref this.module, value, "Module");
        }
    }
    public ICommand SkipCommand
    {
        get
        {
            if (this.skipCommand == null)
            {
                // The command is created on first access and the same instance is returned
                // afterwards; ResetCommand works the same way.
                this.skipCommand = new RelayCommand((arg) =>
                {
                    this.Skip();
                });
            }
            return this.skipCommand;
        }
    }

    private void Skip()
    {
        ServiceProvider.Current.GetRequiredService<FTUEModel>().Finish();
    }

    public ICommand ResetCommand
    {
        get
        {
            if (this.resetCommand == null)
            {
                this.resetCommand = new RelayCommand((arg) =>
                {
                    this.Reset();
                });
            }
            return this.resetCommand;
        }
    }

    private void Reset()
    {
        // Only the completion flag is reset; the saved sequence and module prefs are left as they
        // are, so the next status update resumes from them.
        ServiceProvider.Current.GetRequiredService<FTUEModel>().ClearFTUEProgress();
        RoninGame game = GameBase.Instance as RoninGame;
        game.Disconnect(false, string.Empty);

    }
}
