/*
 * Turns a combat test response into one multi-line text report and writes it to the Unity log in a
 * single Debug.Log call. LogResponseMessage checks that both sides have at least one army, prints
 * per-army troop totals for each attacker and then each defender, and then appends the
 * round-by-round combat log. Every helper appends to the same StringBuilder it is handed, so the
 * order of the calls is the order of the report.
 */
using System.Collections.Generic;
using System.Text;
using CombatServiceClient;
using GameShared;
using GameShared.Combat;
using Turbine;
using UnityEngine;

public class CombatTestSceneLogger
{
    /// <summary>
    /// attackerIds and defenderIds must hold, in slots 0 to Count-1, the keys used in the response
    /// dictionaries. Army i is found through the key in slot i, and a missing key makes the
    /// dictionary lookup throw.
    /// </summary>
    public void LogResponseMessage(System.Guid[] attackerIds, System.Guid[] defenderIds, CombatTestResponse response)
    {
        var builder = new StringBuilder();
        Dictionary<System.Guid, LoadoutDelta> attackers = response.attackers;
        Dictionary<System.Guid, LoadoutDelta> defenders = response.defenders;

        builder.Append("*** Combat Simulation *** \n");
        // The header is already in the builder, but throwing here discards it, so nothing is
        // logged for a response missing either side.
        if (response.attackers.Count < 1)
        {
            throw new System.Exception("Invalid Response: No Attacking Army Found");
        }

        if (response.defenders.Count < 1)
        {
            throw new System.Exception("Invalid Response: No Defending Army Found");
        }

        // Armies are numbered from 1 in the report, so slot 0 prints as "Attacker 1's Army".
        for (int i = 0; i < attackers.Count; i++)
        {
            builder.Append(string.Format("Attacker {0}'s Army:\n",(i + 1)));
            PrintOverallResults(attackers[attackerIds[i]], builder);
        }

        for (int i = 0; i < defenders.Count; i++)
        {
            builder.Append(string.Format("\n\nDefender {0}'s Army:\n",(i + 1)));
            PrintOverallResults(defenders[defenderIds[i]], builder);
        }

        PrintResponseLog(response, builder);

        Debug.Log(builder.ToString());
    }

    private void PrintModifiers(IDictionary<string, float> modifiers, StringBuilder builder)
    {
        foreach (var modifier in modifiers)
        {
            builder.Append(string.Format("      [{0}] : {1}\n", modifier.Key, modifier.Value));
        }
    }

    private void PrintAttackUnits(Unit[] units, StringBuilder builder)
    {
        foreach (var unit in units)
        {
            builder.Append(string.Format("       {0} : {1}\n", unit.name, unit.quantity));
        }
    }

    /// <summary>
    /// A null round list ends the report with a hint instead of an empty combat section.
    /// </summary>
    private void PrintResponseLog(CombatTestResponse response, StringBuilder builder)
    {
        builder.Append("\n\n*** Begin combat ***");
        if (response.log.rounds == null)
        {
            builder.Append("\n There are no Combat Rounds in this battle. Does the Defender have troops?");
            return;
        }

        foreach (var round in response.log.rounds)
        {
            builder.Append(string.Format("\n\nRound {0}:", round.roundNumber));
            // Attack numbers restart at 1 in every round.
            int count = 1;
            foreach (var attack in round.attacks)
            {
                builder.Append(string.Format("\n\n**Attack #{0}**\n", count));

                builder.Append(string.Format("  Attacker bucket: {0}\n", attack.attacker.name));
                builder.Append(string.Format("    Total units: {0}\n    Units:\n", attack.attacker.quantity));
                PrintAttackUnits(attack.attacker.units, builder);
                builder.Append("    Attacker modifiers:\n");
                PrintModifiers(attack.attackerModifiers, builder);

                builder.Append(string.Format("\n  Defender bucket: {0}\n", attack.defender.name));
                builder.Append(string.Format("    Total units: {0}\n    Units:\n", attack.defender.quantity));
                PrintAttackUnits(attack.defender.units, builder);
                builder.Append("    Defender modifiers:\n");
                PrintModifiers(attack.defenderModifiers, builder);

                builder.Append(string.Format("    Casualties taken: {0}", attack.casualties));

                count++;
            }
        }
    }

    /// <summary>
    /// Fetches the troop lookup service on each call and throws if it is missing or if a troopDef
    /// has no combat unit, so one unknown troop aborts the whole report.
    /// </summary>
    private void PrintOverallResults(LoadoutDelta army, StringBuilder builder)
    {
        TroopLookupService troopLookupService = ServiceProvider.Current.GetRequiredService<TroopLookupService>();
        if (troopLookupService == null)
        {
            throw new System.Exception("Error: cannot get the troop lookup service");
        }

        long totalCasualties = 0;
        long totalStarting = 0;
        foreach (var troop in army.Troops)
        {
            ICombatUnit combatUnit = troopLookupService.GetCombatUnitForID(new DataID(troop.troopDef));
            if (combatUnit == null)
            {
                throw new System.Exception(string.Format("Error: unknown troopDef: {0}", troop.troopDef));
            }
            // The starting count is rebuilt as remaining plus taken, e.g. 7 remaining and 3 taken
            // gives 10.
            totalStarting += troop.quantityRemaining + troop.casualtiesTaken;

            builder.Append(string.Format("    Troop: {0}\n", combatUnit.FriendlyName));
            builder.Append(string.Format("      Starting amount: {0}\n", troop.quantityRemaining + troop.casualtiesTaken));
            builder.Append(string.Format("      Quantity remaining: {0} (Casualties taken: {1})\n", troop.quantityRemaining, troop.casualtiesTaken));
            builder.Append(string.Format("      Casualties caused: {0}\n", troop.casualtiesCaused));

            totalCasualties += troop.casualtiesTaken;
        }
        // The totals sum every troop entry of this army. For example, entries starting at 10 and 5
        // with 3 and 0 casualties give 15 starting troops and 3 casualties.
        builder.Append(string.Format(" Total starting troops: {0}\n", totalStarting));
        builder.Append(string.Format(" Total casualties taken: {0}\n\n", totalCasualties));
    }
}
