/*
 * Builds map-generation value modifiers from text IDs and computes a per-cell mask marking where
 * monsters of a level range are present. Each parser matches an ID name against a call-like
 * pattern. On a match it returns a configured modifier, and when it matches but an argument is
 * unusable it throws rather than returning false. For each enabled monster that has population
 * settings, MonsterLevelNearbyModifier scores every cell of a rectangle by level and by density
 * and turns each score into 1 or 0 with ValueThresholdModifier. It keeps cells where both tests
 * pass, then takes the per-cell maximum over all monsters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Turbine;
using Turbine.Threading.Deferrable;
using GameShared;
using GameShared.Map;
using GameShared.Combat;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Implementations here return false with a null modifier when the name is not in their form,
    /// and throw when it is but an argument cannot be used.
    /// </summary>
    public interface IModifierParser
    {
        bool TryParse(DataID id, out IPostProcessValueModifier modifier);
    }

    public class MonsterLevelNearbyModifierParser : IModifierParser
    {
        private Regex parserRegex;
        private Regex monsterRegex;
        private string prefix = "MonsterLevelNearby";

        public MonsterLevelNearbyModifierParser()
        {
            this.InitRegex();
        }

        private void InitRegex()
        {
            // Matches prefix(min, max, density[, name...]) anywhere in the name, e.g.
            // "MonsterLevelNearby(3, 7, 0.5, Wolf, Bear)" gives group 1 "3", group 2 "7", group 3
            // "0.5", and group 4 one capture per repetition such as ", Wolf" and ", Bear".
            this.parserRegex = new Regex(this.prefix + @"\((\d+),\s*(\d+),\s*(\d*\.?\d*)(,?\s*\w*)+\)");
            // Pulls the word after a comma out of one group-4 capture, so a capture with no
            // leading comma does not match and leads to the throw in TryParse.
            this.monsterRegex = new Regex(@",\s*(\w*)");
        }

        public bool TryParse(DataID id, out IPostProcessValueModifier modifier)
        {
            modifier = null;

            // No match means the name is not this modifier type, so the method reports false
            // without throwing; from here on a malformed argument throws.
            Match idMatch = parserRegex.Match(id.Name);
            if (!idMatch.Success)
            {
                return false;
            }

            int minLevel = 0;
            int maxLevel = 0;
            float minDensity = 0f;
            // Group 1 is all digits, but int.TryParse still fails on a value above int.MaxValue
            // such as 3000000000.
            if (!int.TryParse(idMatch.Groups[1].Value, out minLevel))
            {
                throw new Exception("Error: Could not parse first argument for MonsterLevelNearby. Expected int min level.");
            }

            if (!int.TryParse(idMatch.Groups[2].Value, out maxLevel))
            {
                throw new Exception("Error: Could not parse second argument for MonsterLevelNearby. Expected int max level.");
            }

            // float.TryParse uses the invariant culture, so a '.' decimal is read the same on every
            // machine. A density written as an empty string also fails here.
            if (!float.TryParse(idMatch.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out minDensity))
            {
                throw new Exception("Error: Could not parse third argument for MonsterLevelNearby. Expected float min density.");
            }

            IList<DataID> monsterList = null;
            // Match any monster parameters
            var monsterCaptures = idMatch.Groups[4].Captures.Cast<Capture>().Where(c => c.Value.Length > 0).ToList();
            // Empty captures from the repeated group are dropped above; with none left,
            // monsterList stays null, which the modifier reads as every monster in MonstersTable.
            if (monsterCaptures.Count > 0)
            {
                monsterList = new List<DataID>();
                foreach (var monsterMatch in monsterCaptures)
                {
                    Match idParamMatch = monsterRegex.Match(((Capture)monsterMatch).Value);
                    if (!idParamMatch.Success)
                    {
                        throw new Exception("Error: No monster ID could be parsed out of the Monster list for MonsterLevelNearby. Either remove the extra param, or add a list of monsters.");
                    }

                    // Names are not checked against MonstersTable here; an ID with no entry is
                    // skipped later in GetModifiersInAreaDeferred.
                    DataID monsterID = DataID.GetOrCreate(idParamMatch.Groups[1].Value);
                    monsterList.Add(monsterID);
                }
            }

            modifier = new MonsterLevelNearbyModifier(minLevel, maxLevel, minDensity, monsterList);
            return true;
        }
    }

    public class MonsterLevelNearbyModifier : IPostProcessValueModifier
    {
        private const float MIN_LEVEL_THRESHOLD_OFFSET = 0.999f; // Unfortunate since FP arith isn't perfect.

        private int minLevel;
        private int maxLevel;
        /// <summary>
        /// Null when built without a list, until the first GetModifiersInAreaDeferred call fills it
        /// with every ID in MonstersTable and keeps it for later calls.
        /// </summary>
        private IEnumerable<DataID> monsterTypes;
        /// <summary>
        /// Used as the inclusive lower bound of the density threshold; the constructor always
        /// overwrites the 0.01 default.
        /// </summary>
        private float minDensity = 0.01f;

        public MonsterLevelNearbyModifier(int minLevel, int maxLevel, float minDensity, IEnumerable<DataID> monsterTypes = null)
        {
            this.minLevel = minLevel;
            this.maxLevel = maxLevel;
            this.minDensity = minDensity;
            this.monsterTypes = monsterTypes;
        }

        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            if (monsterTypes == null)
            {
                this.InitMonsterTypesFromAllMonsters();
            }

            var monsterPromises = new List<IPromise<float[,]>>();
            MonstersTable monsters = StaticDataProvider.Get<MonstersTable>();
            foreach (DataID monsterID in monsterTypes)
            {
                PvEMonsterDef monster;
                // Disabled monsters, and those missing from MonstersTable or
                // DynamicMapPopulationSettingsTable, add no promise at all.
                if (monsters.TryGet(monsterID, out monster) && monster.Enabled)
                {
                    DynamicMapPopulationSettings settings;
                    if (StaticDataProvider.Get<DynamicMapPopulationSettingsTable>().TryGet(monster.DID, out settings))
                    {
                        var levelModifiers = GetLevelModifiers(settings);
                        var maxLevel = GetMaxLevel(settings);
                        var baseDensity = GetBaseDensity(settings);

                        // Level per cell is MaxLevel times each level modifier's value and passes
                        // when in [minLevel - 0.999, maxLevel]; with minLevel 5 the bound is
                        // 4.001, so a product of 4.9995 meant as 5 still passes while 4.0 fails.
                        var levelThresholdModifier = new ValueThresholdModifier(new MultiplyCombineModifier(levelModifiers, maxLevel), minLevel - MIN_LEVEL_THRESHOLD_OFFSET, this.maxLevel, 1, 0);
                        // Density per cell is MaxDensity times each density modifier's value; it
                        // passes at minDensity or above, with float.MaxValue leaving no practical
                        // upper bound.
                        var multiplyModifiers = new MultiplyCombineModifier(this.GetDensityModifiers(settings), baseDensity);
                        // Per-monster inputs carry this monster's DID as ObjectID to the inner
                        // modifiers, keeping the caller's map and scheduler.
                        var monsterInputs = new PostProcessorInputs() { Map = inputs.Map, ObjectID = monster.DID, Scheduler = inputs.Scheduler };
                        var densityThresholdModifier = new ValueThresholdModifier(multiplyModifiers, this.minDensity, float.MaxValue, 1, 0);
                        // The density grid is requested only after the level grid resolves; the
                        // two 1/0 masks are then merged by per-cell minimum, so a cell is 1 only
                        // when both pass.
                        monsterPromises.Add(levelThresholdModifier.GetModifiersInAreaDeferred(rect, monsterInputs).ThenWaitFor(results =>
                        {
                            return densityThresholdModifier.GetModifiersInAreaDeferred(rect, monsterInputs).Then(
                                otherResults => this.CombineWithMin(rect, new List<float[,]>() { results, otherResults }));
                        }));
                    }
                }
            }

            // Per-cell maximum over all monster masks gives 1 where any monster passes both tests.
            return Deferred.WhenAll(monsterPromises)
                .Then(results => this.CombineWithMax(rect, results));
        }

        private void InitMonsterTypesFromAllMonsters()
        {
            MonstersTable monsters = StaticDataProvider.Get<MonstersTable>();
            monsterTypes = monsters.GetIDs();
        }

        private float[,] CombineWithMin(MapRect rect, IList<float[,]> results)
        {
            // Starting at float.MaxValue lets the first result win the first Math.Min; with no
            // results every cell would stay float.MaxValue.
            float[,] arrayToFill = DynamicPopulationUtils.CreateArrayWithExtents<float>(rect);
            DynamicPopulationUtils.FillWithValue(arrayToFill, float.MaxValue);

            return CombineResultsWith(rect, results, arrayToFill, Math.Min);
        }

        private float[,] CombineWithMax(MapRect rect, IList<float[,]> results)
        {
            // No prefill here, unlike CombineWithMin; each cell ends as the maximum of its
            // starting value and every monster mask.
            float[,] arrayToFill = DynamicPopulationUtils.CreateArrayWithExtents<float>(rect);

            return CombineResultsWith(rect, results, arrayToFill, Math.Max);
        }

        private delegate float CombineFunc(float first, float second);

        /// <summary>
        /// Folds each result into arrayToFill in place, cell by cell, in list order. Loop bounds
        /// come from arrayToFill, so every result must be at least as large in both dimensions or
        /// indexing throws.
        /// </summary>
        private float[,] CombineResultsWith(MapRect rect, IList<float[,]> results, float[,] arrayToFill, CombineFunc combineFunc)
        {
            for (int i = 0; i < arrayToFill.GetLength(0); i++)
            {
                for (int j = 0; j < arrayToFill.GetLength(1); j++)
                {
                    foreach (var result in results)
                    {
                        float val = result[i, j];
                        float oldVal = arrayToFill[i, j];
                        arrayToFill[i, j] = combineFunc.Invoke(val, oldVal);
                    }
                }
            }
            return arrayToFill;
        }

        private IEnumerable<IPostProcessValueModifier> GetModifiers(IEnumerable<DataID> modifierIDs)
        {
            // IDs the service cannot resolve are skipped, leaving that factor out of the product
            // rather than failing.
            PostProcessModifiersService modifierService = ServiceProvider.Current.GetRequiredService<PostProcessModifiersService>();
            IList<IPostProcessValueModifier> modifiers = new List<IPostProcessValueModifier>();
            foreach (var levelMod in modifierIDs)
            {
                IPostProcessValueModifier modifier;
                if (modifierService.TryGetModifier(levelMod, out modifier))
                {
                    modifiers.Add(modifier);
                }
            }

            return modifiers;
        }

        private IEnumerable<IPostProcessValueModifier> GetLevelModifiers(DynamicMapPopulationSettings settings)
        {
            return this.GetModifiers(settings.LevelModifiers);
        }

        private IEnumerable<IPostProcessValueModifier> GetDensityModifiers(DynamicMapPopulationSettings settings)
        {
            return this.GetModifiers(settings.DensityModifiers);
        }

        private float GetMaxLevel(DynamicMapPopulationSettings settings)
        {
            return settings.MaxLevel;
        }

        /// <summary>
        /// MaxDensity, not a separate base value, seeds the density product.
        /// </summary>
        private float GetBaseDensity(DynamicMapPopulationSettings settings)
        {
            return settings.MaxDensity;
        }
    }

    public class EpicenterSubsetModifierParser : IModifierParser
    {
        Regex matchRegex;

        public EpicenterSubsetModifierParser()
        {
            // Accepts EpicenterSubset(<word>) with optional spaces inside the parentheses and
            // needs at least one word character.
            this.matchRegex = new Regex(@"EpicenterSubset\(\s*(\w+)\s*\)");
        }

        public bool TryParse(DataID id, out IPostProcessValueModifier modifier)
        {
            modifier = null;
            Match idParamMatch = matchRegex.Match(id.Name);
            if (!idParamMatch.Success)
            {
                return false;
            }

            if (idParamMatch.Groups.Count < 2)
            {
                throw new Exception(string.Format("EpicenterSubset without any arguments? Format: EpicenterSubset(<subset ID>). Found: {0}", id.Name));
            }

            // The captured word becomes the subset ID; whether EpicenterSubsetTable has it is
            // checked only when the modifier computes.
            DataID subsetID = DataID.GetOrCreate(idParamMatch.Groups[1].Value);
            modifier = new EpicenterSubsetModifier(subsetID);
            return true;
        }
    }
}
