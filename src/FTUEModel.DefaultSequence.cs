using GameShared;
using Turbine;
using Turbine.Client;
using UnityEngine;

public partial class FTUEModel
{
    /// <summary>
    /// The FTUE sequence for this client: the one for the newest minimum client version this build
    /// meets, or, for a local build (or when none fits), the sequence marked as the local build's
    /// default.
    /// </summary>
    public FTUESequence GetDefaultSequence()
    {
        FTUESequenceTable table = StaticDataProvider.Get<FTUESequenceTable>();
        string version = ServiceProvider.Current.GetRequiredService<ClientBootstrapper>().Options.Version;

        int changelist = ClientVersionUtils.LOCAL_BUILD;
        try
        {
            changelist = ClientVersionUtils.ParseChangelistFromClientVersion(version);
        }
        catch (System.Exception exc)
        {
            Log.Warn("Could not read the changelist from client version {0}; using the local build's FTUE. {1}", version, exc.Message);
        }

        FTUESequence sequence = null;
        if (changelist != ClientVersionUtils.LOCAL_BUILD)
        {
            sequence = table.GetSequenceForClientVersion(changelist);
        }
        return sequence ?? table.GetLocalBuildFallbackSequence();
    }

    /// <summary>
    /// Switches the FTUE to the given sequence from its first module, and remembers the choice
    /// (PlayerPrefs "FTUESequence"/"FTUEModule", which UpdateFTUEStatus reads).
    /// </summary>
    public void SetSequenceType(FTUESequence sequence)
    {
        this.CurrentSequence = sequence;
        this.currentModule = 0;
        PlayerPrefs.SetString("FTUESequence", sequence != null ? sequence.DID.Name : string.Empty);
        PlayerPrefs.SetInt("FTUEModule", 0);
        PlayerPrefs.Save();
    }
}
