/*
 * Generates pronounceable random names with a character-level Markov chain of order 2, built from
 * the sample names in the "SampleNames" record. The first GenerateRandomName call runs
 * ProcessData, which loads that record. ProcessWord splits each sample into two-character contexts
 * and the character that follows each one, AddCharacter tallies them in chains, and
 * CalculateChances turns the tallies into per-context probabilities. Generation then walks the
 * chain from the start context, drawing each next character through GetCharInfoByChance until it
 * reaches the end marker or the length cap. The chains dictionary and the random source are shared
 * by all calls on the table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUERandomNameInfoTable : StaticDataObjectTable<FTUERandomNameInfo>
    {
        ILogger logger = LogManager.GetLogger<StaticDataProvider>();
        Random random = new Random();
        /// <summary>
        /// Maps each two-character context to the characters seen after it, with their counts and,
        /// after CalculateChances, their probabilities.
        /// </summary>
        Dictionary<string, List<CharInfo>> chains = new Dictionary<string, List<CharInfo>>();
        /// <summary>
        /// Marks both the start of a word, by padding the first context, and its end, as the
        /// character that follows the last letter.
        /// </summary>
        const char TokenChar = '*';
        const char InvalidChar = '\0';

        class CharInfo
        {
            public bool IsEmpty { get { return character == InvalidChar; } }
            public char character = InvalidChar;
            public float chance = 0;
            public int count = 1;
        }

        /// <summary>
        /// Context length; with 2, WordKeyStart is "**" and every chain key is two characters long.
        /// </summary>
        static readonly int Order = 2;
        /// <summary>
        /// Number of attempts GenerateRandomName makes to reach minLength before it gives up and
        /// returns whatever the last attempt produced.
        /// </summary>
        static readonly int MaxTries = 10;
        static readonly string WordKeyStart = new string(TokenChar, Order);
        static readonly CharInfo EmptyCharInfo = null;

        const string SAMPLE_NAMES_ID = "SampleNames";
        private List<string> SampleNames;
        FTUERandomNameInfo randomNameInfo;

        public string GenerateRandomName(int minLength=5, int maxLength=16)
        {
            // The chain is built lazily on first use. If the record was missing, randomNameInfo
            // stays null and this reruns on each call; with no chains, every attempt yields an
            // empty string.
            if (randomNameInfo == null)
            {
                ProcessData();
            }

            int tries = MaxTries;
            string word = string.Empty;
            while (word.Length < minLength && tries > 0)
            {
                word = GenerateRandomWordInternal(minLength, maxLength);
                tries--;
            }

            return word;
        }

        void ProcessData()
        {
            DataID did = DataID.GetOrCreate(SAMPLE_NAMES_ID);
            randomNameInfo = Get(did.ID);

            if(randomNameInfo == null)
            {
                logger.Error(string.Format("Failed to get DataID for: {0}. Data Id Name: {1}", typeof(FTUERandomNameInfo), SAMPLE_NAMES_ID));
                return;
            }

            SampleNames = randomNameInfo.SampleNames;
            foreach (string word in SampleNames)
            {
                ProcessWord(word);
            }
            CalculateChances();
        }

        string GenerateRandomWordInternal(int minLength, int maxLength)
        {
            // Builds one word by looking up the current two-character context, appending the drawn
            // character and sliding the context one step right; for example, "**" drawing 'A'
            // gives "*A", then drawing 'n' gives "An".
            StringBuilder word = new StringBuilder(maxLength + 1);

            var key = new StringBuilder(Order + 1);
            key.Append(WordKeyStart);

            while (word.Length < maxLength)
            {
                var ch = GetCharInfoByChance(key.ToString(), random.NextDouble());

                // A null result means the context has no recorded followers or the draw fell past
                // the cumulative sum; either case ends the word.
                if (ch == null || ch.IsEmpty)
                {
                    break;
                }

                word.Append(ch.character);
                key.Remove(0, 1).Append(ch.character);
            }
            // Drops the last character, which is normally the '*' terminator: no key ends in '*',
            // so drawing it makes the next lookup fail. If maxLength stopped the loop instead, a
            // real letter is dropped, so names are at most maxLength - 1 long.
            var result = word.Length > 0 ? word.Remove(word.Length - 1, 1).ToString() : string.Empty;

            return result;
        }

        void ProcessWord(string word)
        {
            // Pads the sample; for example, "Ann" becomes "**Ann*", which yields the pairs
            // "**"->'A', "*A"->'n', "An"->'n' and "nn"->'*'.
            word = string.Format("{0}{1}{2}", WordKeyStart, word, TokenChar);
            for (int i = 0; i < word.Length - Order; i++)
            {
                var key = word.Substring(i, Order);
                AddCharacter(key, word[i + Order]);
            }
        }

        void AddCharacter(string key, char ch)
        {
            List<CharInfo> info;
            if (!chains.TryGetValue(key, out info))
            {
                info = new List<CharInfo>();
                chains.Add(key, info);
            }

            // Reuses the entry for a character already seen after this key, otherwise adds a new
            // one; the count is incremented in both cases.
            CharInfo ci = null;
            for (int i = 0; i < info.Count; ++i)
            {
                if (info[i].character == ch)
                {
                    ci = info[i];
                    break;
                }
            }

            if (ci == null || ci.IsEmpty)
            {
                ci = new CharInfo() { character = ch };
                info.Add(ci);
            }
            ci.count++;
        }

        void CalculateChances()
        {
            foreach (var item in chains)
            {
                // Normalises each context's counts so its chances sum to 1, for example counts 1
                // and 3 give 0.25 and 0.75, then sorts them in ascending order.
                float totalCount = 0;
                for (int i = 0; i < item.Value.Count; ++i)
                {
                    totalCount += item.Value[i].count;
                }

                for (int i = 0; i < item.Value.Count; ++i)
                {
                    CharInfo ci = item.Value[i];
                    ci.chance = ci.count / totalCount;
                }
                item.Value.Sort((CharInfo a, CharInfo b) => { return a.chance.CompareTo(b.chance); });
            }
        }

        CharInfo GetCharInfoByChance(string key, double probability)
        {
            var result = EmptyCharInfo;
            List<CharInfo> charInfoList;
            if (chains.TryGetValue(key, out charInfoList))
            {
                // Walks the cumulative chances and returns the first entry whose running total
                // exceeds probability. With chances 0.25 and 0.75, a draw of 0.5 skips the first
                // entry (total 0.25) and picks the second (total 1.0).
                var chance = 0.0f;
                for (int i = 0; i < charInfoList.Count; ++i)
                {
                    chance += charInfoList[i].chance;
                    if (probability < chance)
                    {
                        result = charInfoList[i];
                        break;
                    }
                }
            }
            return result;
        }
    }
}
