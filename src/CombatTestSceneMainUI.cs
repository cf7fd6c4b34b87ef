/*
 * Drives a combat test scene. The user sets how many attacker and defender armies exist, picks
 * one, fills its troop counts through a panel of labeled input fields, and sends all armies to the
 * combat service, whose response is logged. Armies live in dictionaries keyed by Guid. The
 * AttackerId and DefenderId arrays give each key a slot, so selection by index, the troop panel
 * and the logger can find an army by position. Start must run first, since it creates the
 * collections and one army per side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombatServiceClient;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CombatTestSceneMainUI: MonoBehaviour
{
    /// <summary>
    /// Created in Start and used only when a combat response arrives.
    /// </summary>
    private CombatTestSceneLogger Logger;
    private const int MaxAttackers = 10;
    private const int MaxDefenders = 10;

    public GameObject TroopSelectPanel;
    public Text AttackerCount;
    public Text DefenderCount;
    public Text SelectedAttackerText;
    public Text SelectedDefenderText;

    // Variables
    private Dictionary<System.Guid, Army> Attackers;
    /// <summary>
    /// Keyed by the Guids in DefenderId; slots 0 to Count-1 of that array must hold exactly these
    /// keys.
    /// </summary>
    private Dictionary<System.Guid, Army> Defenders;
    /// <summary>
    /// Slot i holds the key of the army shown to the user as number i+1. Slots from Count onward
    /// are Guid.Empty or unused.
    /// </summary>
    private System.Guid[] AttackerId;
    private System.Guid[] DefenderId;

    /// <summary>
    /// Index-aligned with each other and with the panel rows, so row i has label i and input i.
    /// </summary>
    private List<Text> m_uiTroopSelectLabels = new List<Text>();
    private List<InputField> m_uiTroopSelectInputs = new List<InputField>();

    /// <summary>
    /// Zero-based indexes into the id arrays; the UI text shows them plus one.
    /// </summary>
    private int SelectedAttacker;
    private int SelectedDefender;
    /// <summary>
    /// Chooses which side TroopAmountChanged and PopulateTroopSelectPanel read and write.
    /// </summary>
    private bool isAttackerSelected;

    // Use this for initialization
    void Start()
    {
        Attackers = new Dictionary<System.Guid, Army>();
        Defenders = new Dictionary<System.Guid, Army>();
        AttackerId = new System.Guid[MaxAttackers];
        DefenderId = new System.Guid[MaxDefenders];

        IncreaseAttackers();
        IncreaseDefenders();

        isAttackerSelected = true;

        Logger = new CombatTestSceneLogger();

        // Rows are the children of the panel's first child. The listener reads the label at end of
        // edit, so it updates whichever troop name PopulateTroopSelectPanel last put in that row.
        // Empty text counts as 0, which removes the troop. Non-numeric text makes Convert.ToInt32
        // throw.
        for (int i = 0; i < TroopSelectPanel.transform.GetChild(0).childCount; i++)
        {
            GameObject entry = TroopSelectPanel.transform.GetChild(0).GetChild(i).gameObject;
            Text textLabel = entry.GetComponentInChildren<Text>();
            InputField amountInput = entry.GetComponentInChildren<InputField>();
            amountInput.onEndEdit.AddListener(delegate
            {
                TroopAmountChanged(textLabel.text, string.IsNullOrEmpty(amountInput.text) ? 0 : Convert.ToInt32(amountInput.text));
            });

            m_uiTroopSelectLabels.Add(textLabel);
            m_uiTroopSelectInputs.Add(amountInput);
        }
    }

    void TroopAmountChanged(string troopType, int value)
    {
        // The army is looked up before the value is checked, so a negative value is rejected
        // without changing anything.
        Army army = isAttackerSelected ? Attackers[AttackerId[SelectedAttacker]] : Defenders[DefenderId[SelectedDefender]];
        DataID troopID = DataID.GetOrCreate(troopType);

        if (value < 0)
        {
            Debug.LogError("Cannot input negative number of troops.");
            return;
        }
        else if (value == 0)
        {
            // Zero removes the entry rather than storing 0, so only positive counts reach the
            // request.
            army.Remove(troopID);
        }
        else
        {
            army[troopID] = value;
        }
    }
    public void IncreaseAttackers()
    {
        if (Attackers.Count < MaxAttackers)
        {
            // Both lines index with Count before Add changes it, so they use the same slot. With 2
            // armies, slot 2 gets the new Guid and the army, and Count becomes 3.
            AttackerId[Attackers.Count] = System.Guid.NewGuid();
            Attackers.Add(AttackerId[Attackers.Count], new Army());
            AttackerCount.text = Attackers.Count.ToString();
        }
        else
        {
            Debug.LogError(string.Format("Max Attackers is {0}!", MaxAttackers));
        }
    }

    public void DecreaseAttackers()
    {
        if (Attackers.Count > 1)
        {
            // After Remove, Count has dropped by one, so the next line clears the same slot. With
            // 3 armies, slot 2 is removed and then cleared.
            Attackers.Remove(AttackerId[Attackers.Count - 1]);
            AttackerId[Attackers.Count] = Guid.Empty;
            AttackerCount.text = Attackers.Count.ToString();

            // Keeps the selection inside the remaining armies. Removing army 3 while it is
            // selected moves the selection to army 2.
            if (SelectedAttacker >= Attackers.Count)
            {
                SelectedAttacker = Attackers.Count - 1;
                SelectedAttackerText.text = (SelectedAttacker + 1).ToString();
            }
        }
        else
        {
            Debug.LogError("You need at least 1 Attacker!");
        }
    }

    public void IncreaseDefenders()
    {
        if (Defenders.Count < MaxDefenders)
        {
            DefenderId[Defenders.Count] = System.Guid.NewGuid();
            Defenders.Add(DefenderId[Defenders.Count], new Army());
            DefenderCount.text = Defenders.Count.ToString();
        }
        else
        {
            Debug.LogError(string.Format("Max Defenders is {0}!", MaxDefenders));
        }
    }

    public void DecreaseDefenders()
    {
        if (Defenders.Count > 1)
        {
            // Mirrors DecreaseAttackers: the key in the last slot is removed, then that slot is
            // cleared through the new Count.
            Defenders.Remove(DefenderId[Defenders.Count - 1]);
            DefenderId[Defenders.Count] = Guid.Empty;
            DefenderCount.text = Defenders.Count.ToString();

            if (SelectedDefender >= Defenders.Count)
            {
                SelectedDefender = Defenders.Count - 1;
                SelectedDefenderText.text = (SelectedDefender + 1).ToString();
            }
        }
        else
        {
            Debug.LogError("You need at least 1 Attacker!");
        }
    }

    /// <summary>
    /// The index stays within 0 to Count-1. At either end it logs an error and keeps the index, but
    /// still rewrites the label.
    /// </summary>
    public void SelectAttacker(bool next)
    {
        if (next && SelectedAttacker < Attackers.Count - 1)
        {
            SelectedAttacker++;
        }
        else if (SelectedAttacker > 0 && !next)
        {
            SelectedAttacker--;
        }
        else
        {
            Debug.LogError("Cannot select an attacker that is not created!");
        }

        SelectedAttackerText.text = (SelectedAttacker + 1).ToString();
    }

    public void SelectDefender(bool next)
    {
        if (SelectedDefender < Defenders.Count - 1 && next)
        {
            SelectedDefender++;
        }
        else if (SelectedDefender > 0 && !next)
        {
            SelectedDefender--;
        }
        else
        {
            Debug.LogError("Cannot select an defender that is not created!");
        }

        SelectedDefenderText.text = (SelectedDefender + 1).ToString();
    }

    public void OnFightClicked()
    {
        CombatTestRequest request = CreateCombatRequest(Attackers, Defenders);
        ICombatService service = ServiceProvider.Current.GetRequiredService<ICombatService>();
        IUnityTaskScheduler taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        // The continuation runs through the Unity task scheduler and reads the AttackerId and
        // DefenderId fields when the response arrives, so armies changed in the meantime affect
        // the log. Errors from the request or the logger are logged by message only.
        service.TestCombatDeferred(request)
               .Then(taskScheduler, response => Logger.LogResponseMessage(AttackerId, DefenderId,response))
               .Catch(ex => Debug.LogError(ex.Message));
    }

    /// <summary>
    /// Every army on each side goes into the request under its Guid, with a fixed static data
    /// version string.
    /// </summary>
    private CombatTestRequest CreateCombatRequest(Dictionary<System.Guid, Army> attackers, Dictionary<System.Guid, Army> defenders)
    {
        CombatTestRequest request = new CombatTestRequest();
        request.staticDataVersion = "0_default";
        request.attackers = new Dictionary<System.Guid, Dictionary<string, ArmyLoadout[]>>();
        request.defenders = new Dictionary<System.Guid, Dictionary<string, ArmyLoadout[]>>();

        foreach (var attacker in attackers.Keys)
        {
            AddArmyToCombatRequest(true, attacker, attackers[attacker], request);
        }

        foreach (var defender in defenders.Keys)
        {
            AddArmyToCombatRequest(false, defender, defenders[defender], request);
        }

        return request;
    }

    private void AddArmyToCombatRequest(bool attacker, System.Guid id, Army army, CombatTestRequest request)
    {
        // Each troop becomes one ArmyLoadout at level 1, and the array is stored under the single
        // key "loadout". An army with no troops sends an empty array.
        DataID[] unitIDs = army.GetUnitIDs().ToArray();
        ArmyLoadout[] loadout = new ArmyLoadout[unitIDs.Count()];
        for (int i = 0; i < unitIDs.Count(); i++)
        {
            int quantity;
            army.TryGetValue(unitIDs[i], out quantity);

            loadout[i] = new ArmyLoadout()
            {
                troop_def = unitIDs[i].ID,
                level = 1,
                quantity = quantity
            };
        }

        Dictionary<string, ArmyLoadout[]> loadouts = new Dictionary<string, ArmyLoadout[]>();
        loadouts.Add("loadout", loadout);

        if (attacker)
        {
            request.attackers.Add(id, loadouts);
        }
        else
        {
            request.defenders.Add(id, loadouts);
        }
    }


    /// <summary>
    /// 0 colors the panel red for attackers, and 1 colors it blue for defenders.
    /// </summary>
    public void OnAttackerTroopTypeClicked(string combatClass)
    {
        isAttackerSelected = true;
        TroopSelectPanel.SetActive(true);
        PopulateTroopSelectPanel(combatClass, 0);
    }

    public void OnDefenderTroopTypeClicked(string combatClass)
    {
        isAttackerSelected = false;
        TroopSelectPanel.SetActive(true);
        PopulateTroopSelectPanel(combatClass, 1);
    }

    public void OnClickBackground()
    {
        TroopSelectPanel.SetActive(false);
    }

    private void PopulateTroopSelectPanel(string combatClass, int army)
    {
        if(army == 0)
        {
            TroopSelectPanel.GetComponent<Image>().color = Color.red;
        }
        else
        {
            TroopSelectPanel.GetComponent<Image>().color = Color.blue;
        }

        IList<DataID> troopIDs;
        {
            TroopLookupService troopLookupService = ServiceProvider.Current.GetRequiredService<TroopLookupService>();
            // The class name is parsed ignoring case; a name that is not a CombatClass member
            // makes Enum.Parse throw.
            CombatClass cc = (CombatClass)Enum.Parse(typeof(CombatClass), combatClass, true);  // ignorecase
            troopIDs = troopLookupService.GetUnitIDsForCombatClass(cc);
        }

        // Troop i goes into panel row i, so the panel needs at least as many rows as the class has
        // troops.
        for (int i = 0; i < troopIDs.Count; i++)
        {
            m_uiTroopSelectLabels[i].transform.parent.gameObject.SetActive(true);
            m_uiTroopSelectLabels[i].text = troopIDs[i].Name;

            int quantity=0;
            // Shows the selected army's stored count, or 0 when the troop is absent.
            Army army_temp = isAttackerSelected ? Attackers[AttackerId[SelectedAttacker]] : Defenders[DefenderId[SelectedDefender]];
            if (army_temp.TryGetValue(troopIDs[i], out quantity))
            {
                m_uiTroopSelectInputs[i].text = Convert.ToString(quantity);
            }
            else
            {
                m_uiTroopSelectInputs[i].text = Convert.ToString(0);
            }
        }

        // Hides rows left over from a class with more troops.
        for (int i = troopIDs.Count; i < m_uiTroopSelectLabels.Count; i++)
        {
            m_uiTroopSelectLabels[i].transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces every defender army with one army built from the preset and selects it. The new id
    /// array leaves slots 1 and up empty. A repeated TroopID keeps the later quantity.
    /// </summary>
    public void ApplyDefenderTroopPreset(IList<TroopQuantity> troops)
    {
        // clear defender Army, cause this is just for test scene.
        Defenders.Clear();
        DefenderId = new System.Guid[MaxDefenders];
        Army defenderArmy = new Army();

        // fill all troops from preset onto defender Army.
        for(int i = 0; i < troops.Count; i++)
        {
            DataID tempID = troops[i].TroopID;
            defenderArmy[tempID] = troops[i].Quantity;
        }

        DefenderId[0] = Guid.NewGuid();
        Defenders.Add(DefenderId[0], defenderArmy);

        SelectedDefender = 0;
        DefenderCount.text = Defenders.Count.ToString();
    }
}
