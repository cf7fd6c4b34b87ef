/*
 * Produces a random player name on OnPress and exposes it through PlayerName for binding. The
 * FTUERandomNameInfoTable is fetched on the first press and asked for two words of bounded length,
 * which are joined with a hyphen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.Logging;
using GameShared;
using UnityEngine.EventSystems;
using GameClient;
using Turbine.Unity;
using UnityEngine;

public class ProceduralNameButton : NotificationMonoBehaviour
{
    private string playerName;
    FTUERandomNameInfoTable nameGenerator;
    private static readonly int MinNumberOfCharacters = 4;
    private static readonly int MaxNumberOfCharacters = 8;
    private static readonly int NumberOfNamesPerWord = 2;
    /// <summary>
    /// Caps the combined letters of both words; the hyphen is not counted.
    /// </summary>
    private static readonly int MaxNameLength = 15;
    private static readonly string Format = "{0}-{1}";

	public string PlayerName
    {
        get
        {
            return playerName;
        }
        set
        {
            this.SetProperty(ref playerName, value);
        }
    }

    public void OnPress()
    {
        if (nameGenerator == null)
        {
            // Loaded on the first press rather than at startup, then reused.
            nameGenerator = StaticDataProvider.Get<FTUERandomNameInfoTable>();
        }
        PlayerName = GenerateName();
    }

    private string GenerateName()
    {
        string[] names = new string[NumberOfNamesPerWord];
        int numOfCharacters = 0;
        for (int i = 0; i < names.Length; i++)
        {
            // Each word's cap shrinks by the letters already used: an 8-letter first word leaves
            // min(8, 15 - 8) = 7 for the second.
            int maxNumOfCars = Mathf.Min(MaxNumberOfCharacters, MaxNameLength - numOfCharacters);
            names[i] = nameGenerator.GenerateRandomName(MinNumberOfCharacters, maxNumOfCars);
            numOfCharacters += names[i].Length;
        }
        // The string array fills the params argument of string.Format directly, so its length must
        // match the two placeholders in Format.
        return string.Format(Format, names);
    }

    #region statistics
    private const int TestAmount = 1000000;

    private void NumbersTest()
    {
        Dictionary<string, int> times = new Dictionary<string, int>();
        int consecutiveCollisions = 0;
        int maxConsecutiveCollisions = 0;

        for (int i = 0; i < TestAmount; i++)
        {
            string name = nameGenerator.GenerateRandomName(MinNumberOfCharacters, MaxNumberOfCharacters);

            if (times.ContainsKey(name))
            {
                times[name]++;
                i--;
                consecutiveCollisions++;
            }
            else
            {
                times.Add(name, 1);
                if (maxConsecutiveCollisions < consecutiveCollisions)
                {
                    maxConsecutiveCollisions = consecutiveCollisions;
                }
                consecutiveCollisions = 0;
            }
        }
        
        float numCollisions = times.Values.Where(x => x > 1).Sum();
        float totalOfPressed = times.Values.Where(x=> x >= 1).Sum();
        Debug.Log("How many times people pressed the button: " + totalOfPressed);
        Debug.Log("Total Number of collisions: " + numCollisions);
        Debug.Log("Max consecutive collisions: " + maxConsecutiveCollisions);
    }
    #endregion
}
