/*
 * Tracks the material in focus for synthesis and derives display values from it. The focus setter
 * moves the IsCurrent flag from the previous entry to the new one. It then sets the next level and
 * two labels from the entry's level, and each of these values raises its own change notification.
 * FocusMaterials is stored separately and is not touched by the focus setter.
 */
using GameClient;
using GameShared;
using Turbine.Unity;

public class MaterialSynthesisManager : NotificationMonoBehaviour
{
    private MaterialModelEntry focusMaterialEntry;
    private MaterialModelEntry[] focusMaterials;
    private int focusNextLevel;

    private string focusMaterialNameAndLevel;
    private string focusMaterialNameAndNextLevel;

    public MaterialModelEntry FocusMaterialEntry
    {
        get { return this.focusMaterialEntry; }
        set
        {
            // The old entry's flag must be cleared before SetProperty replaces the field, or there
            // would be no way left to reach it.
            if (FocusMaterialEntry != null)
            {
                FocusMaterialEntry.IsCurrent = false;
            }

            SetProperty(ref this.focusMaterialEntry, value, () => FocusMaterialEntry);
            FocusMaterialEntry.IsCurrent = true;
            // For example, an entry at level 3 gives a next level of 4, the label "Name: Level 3"
            // and the label "Name: Level 4".
            FocusNextLevel = FocusMaterialEntry.Level + 1;
            FocusMaterialNameAndLevel = string.Format("{0}: Level {1}", FocusMaterialEntry.MaterialStaticData.Name, FocusMaterialEntry.Level);
            FocusMaterialNameAndNextLevel = string.Format("{0}: Level {1}", FocusMaterialEntry.MaterialStaticData.Name, FocusNextLevel);
        }
    }

    public MaterialModelEntry[] FocusMaterials
    {
        get { return focusMaterials; }
        set { SetProperty(ref this.focusMaterials, value, () => FocusMaterials); }
    }

    public int FocusNextLevel
    {
        get { return focusNextLevel; }
        set { SetProperty(ref this.focusNextLevel, value, () => FocusNextLevel); }
    }

    public string FocusMaterialNameAndLevel
    {
        get { return focusMaterialNameAndLevel; }
        set { SetProperty(ref this.focusMaterialNameAndLevel, value, () => FocusMaterialNameAndLevel); }
    }

    public string FocusMaterialNameAndNextLevel
    {
        get { return focusMaterialNameAndNextLevel; }
        set { SetProperty(ref this.focusMaterialNameAndNextLevel, value, () => FocusMaterialNameAndNextLevel); }
    }
}
