using GameClient;
using GameShared;
using GameShared.Combat;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;

/// <summary>
/// Manages the widget that displays a troop type in full size
/// </summary>
public class TroopDetailManager : NotificationMonoBehaviour
{
    private Bindings binding;
    private TroopTraitsTable tTable;
    private ICombatUnit focusUnit;
    private TroopEntry focusTroopEntry;
    private ICommand openDismissDialogCommand;

    private NotifyList<TroopTrait> traits = new NotifyList<TroopTrait>();

    /// <summary>
    /// Gets or sets the focus unit.
    /// </summary>
    /// <value>The focus unit.</value>
    public ICombatUnit FocusUnit
    {
        get
        {
            return this.focusUnit;
        }

        set
        {
            this.SetProperty(ref this.focusUnit, value, nameof(this.FocusUnit), this.OnFocusUnitChanged);
        }
    }

    /// <summary>
    /// Called when [focus unit changed].
    /// </summary>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    private void OnFocusUnitChanged(ICombatUnit oldValue, ICombatUnit newValue)
    {
        // Traps are looked up in the trap bag and everything else in the army bag. A null unit
        // throws here.
        if (newValue.CombatClass == CombatClass.Trap)
        {
            this.FocusTroopEntry = Turbine.ServiceProviderExtensions.GetRequiredService<ArmyModel>(Turbine.ServiceProvider.Current).TrapBag.GetOrCreateTroopEntry(newValue.DID, 0);
        }
        else
        {
            this.FocusTroopEntry = Turbine.ServiceProviderExtensions.GetRequiredService<ArmyModel>(Turbine.ServiceProvider.Current).ArmyBag.GetOrCreateTroopEntry(newValue.DID, 0);
        }

        // Traits are rebuilt for each unit; only troop definitions have traits.
        this.Traits.Clear();
        TroopDef troopDef = newValue as TroopDef;
        if (troopDef != null && troopDef.Traits != null)
        {
            for (int i = 0; i < troopDef.Traits.Count; i++)
            {
                // Each trait id must resolve through the traits table loaded in Awake.
                this.Traits.Add(this.tTable.Get(troopDef.Traits[i]));
            }
        }
    }

    /// <summary>
    /// Gets or sets the focus troop entry.
    /// </summary>
    /// <value>The focus troop entry.</value>
    public TroopEntry FocusTroopEntry
    {
        get
        {
            return this.focusTroopEntry;
        }

        set
        {
            this.SetProperty(ref this.focusTroopEntry, value, nameof(this.FocusTroopEntry));
        }
    }

    public void UpdateCount()
    {
        // Rechecks whether the dismiss command can run after the troop count changes.
        this.OpenDismissDialogCommand.SafeUpdate();
    }

    public NotifyList<TroopTrait> Traits
    {
        get
        {
            return this.traits;
        }

        set
        {
            this.SetProperty(ref this.traits, value, nameof(Traits));
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        this.binding = this.GetComponent<Bindings>();
        this.tTable = StaticDataProvider.Get<TroopTraitsTable>();
    }

    /// <summary>
    /// Called when [enable].
    /// </summary>
    private void OnEnable()
    {
        // Replaces a unit data context with this manager, so bindings read from it. Later enables
        // find this manager as the context and keep the focus unit already set.
        if (this.binding.DataContext is ICombatUnit)
        {
            this.FocusUnit = (ICombatUnit)this.binding.DataContext;
            this.binding.DataContext = this;
        }
    }

    /// <summary>
    /// Gets the open dismiss dialog command.
    /// </summary>
    /// <value>The open dismiss dialog command.</value>
    public ICommand OpenDismissDialogCommand
    {
        get
        {
            if (this.openDismissDialogCommand == null)
            {
                // The command is created once on first access.
                this.openDismissDialogCommand = new RelayCommand((arg) =>
                {
                    this.OpenDismissDialog();
                },
                    (arg) =>
                    {
                        return this.CanOpenDismissDialog();
                    });
            }

            return this.openDismissDialogCommand;
        }
    }

    /// <summary>
    /// Opens the dismiss dialog.
    /// </summary>
    public void OpenDismissDialog()
    {
        DialogUtils.SliderDialog(new TroopDismissDialog(), this);
    }

    /// <summary>
    /// Determines whether this instance [can open Dismiss dialog].
    /// </summary>
    /// <returns><c>true</c> if this instance [can open Dismiss dialog]; otherwise, <c>false</c>.</returns>
    private bool CanOpenDismissDialog()
    {
        // Dismissal is allowed only when at least one of the focused troop is owned.
        return this.FocusTroopEntry.Count > 0;
    }
}
