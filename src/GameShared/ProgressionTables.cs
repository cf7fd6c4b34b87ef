/*
 * Loads named progressions, which map a long input to a typed output, from worksheets and serves
 * them by DataID. ProgressionTable.ImportWorksheets reads each row's name and type name, builds
 * the matching TableProgression through InitializeProgressionByTypeName, and lets it parse its own
 * cells. SparseStep rows are read into a SparseStepProgression and expanded into a dense
 * TableProgression, so every imported progression is a table indexed by input. ProgressionVerifier
 * provides checks that other tables call from their Verify methods, and IProgressionExtensions
 * converts looked-up outputs to a requested type.
 */
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using Turbine;
using Turbine.Collections;

namespace GameShared
{
    /// <summary>
    /// Separate progression table type with the same loading and lookup behaviour as
    /// ProgressionTable.
    /// </summary>
    public class EventScoreProgressionTable : ProgressionTable
    {
    }

    public static class IProgressionExtensions
    {
        /// <summary>
        /// Converts the boxed output with Convert.ChangeType, so a long progression can be read as
        /// an int or a double. Values that cannot be converted throw the exceptions ChangeType
        /// throws.
        /// </summary>
        public static T GetValue<T>(this IProgression prog, long inputValue)
        {
            return (T)System.Convert.ChangeType(prog.Get(inputValue), typeof(T));
        }
        /// <summary>
        /// Returns the output at the largest input. For example, a table of five entries has a max
        /// input of 4 and yields its fifth value.
        /// </summary>
        public static bool InqMaxValue<T>(this IProgression prog, out T value)
        {
            long max;

            // Get raw max (if supported).
            if (!prog.InqMax(out max))
            {
                // If this one does not support max queries, fail.
                value = default(T);
                return false;
            }

            value = prog.GetValue<T>(max);
            return true;
        }

        /// <summary>
        /// Like InqMaxValue, but throws InvalidOperationException when the progression cannot
        /// report a max.
        /// </summary>
        public static T GetMaxValue<T>(this IProgression prog)
        {
            T value;
            if (!prog.InqMaxValue(out value))
                throw new System.InvalidOperationException(string.Format("No max value found for {0}", prog.DID.Name));

            return value;
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class ProgressionTable : IMultiFileStaticDataTable, IWorksheetImporter, IProgressionTable
    {
        /// <summary>
        /// Keyed by the progression's DataID.ID rather than by the DataID itself.
        /// </summary>
        [JsonProperty]
        public System.Collections.Generic.Dictionary<long, IProgression> Progressions { get; private set; }

        public ProgressionTable()
        {
            Progressions = new System.Collections.Generic.Dictionary<long, IProgression>();
        }

        /// <summary>
        /// Returns null when no progression has this ID.
        /// </summary>
        public IProgression Get(DataID i_progDataID)
        {
            IProgression prog;
            Progressions.TryGetValue(i_progDataID.ID, out prog);
            return prog;
        }

        /// <summary>
        /// Direct cast: a progression with another output type throws InvalidCastException, while a
        /// missing one stays null.
        /// </summary>
        public IProgression<T> Get<T>(DataID i_progDataID)
        {
            IProgression prog = Get(i_progDataID);
            return (IProgression<T>)prog;
        }
        #region IStaticDataTable

        /// <summary>
        /// Problems surface as exceptions thrown by each progression's own Verify, not as entries
        /// in ec. TableProgression.Verify does nothing.
        /// </summary>
        public void Verify(ErrorCollector ec)
        {
            foreach (IProgression prog in Progressions.Values)
                prog.Verify();
        }

        /// <summary>
        /// Read progressions from the worksheet.
        /// </summary>
        public void ImportWorksheets(IWorksheetImportManager importManager, System.Collections.Generic.Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, string[,]> pair in i_worksheets)
            {
                string worksheetName = pair.Key;
                string[,] worksheet = pair.Value;

                // Each row of every worksheet is a candidate progression; an empty sheet aborts
                // the whole import.
                int numRows = worksheet.GetLength(0);
                if (numRows < 1)
                {
                    throw new System.Exception(string.Format("Error: No rows in worksheet: {0}", worksheetName));
                }

                for (int r = 0; r < numRows; r++)
                {
                    string progName = worksheet[r, 0];
                    // Rows with no name are skipped. This is also how the output row of a
                    // SparseStep progression, which the row above reads, is passed over, provided
                    // its first cell is empty.
                    if (progName == null)
                        continue;

                    DataID didProg = DataID.GetOrCreate(progName);

                    // Column 1 holds the type name; values start at column 2.
                    string typeName = worksheet[r, 1];

                    //allocate a new progression object based on the desired data type.
                    IProgression prog = null;
                    try
                    {
                        prog = InitializeProgressionByTypeName(typeName);
                        prog.DID = didProg;
                        prog.ReadFromExcelWorksheet(worksheet, r);
                        // Add throws on a name already used in any worksheet; the catch below
                        // handles that like any parse error.
                        Progressions.Add(didProg.ID, prog);
                    }
                    catch (System.Exception e)
                    {
                        // The reported row is r + 2, so the first array row, r = 0, is reported as
                        // row 2; the message itself hedges the number.
                        int row = r + 2;
                        throw new System.Exception(string.Format("\nProgression: [{0}] (maybe at row {1}?)\n\n{2}", progName, row, e));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the progression class from the type name. Every type becomes a TableProgression.
        /// SparseStep sets the sparse flag, so cells are read as input/output pairs and expanded.
        /// DataIDTable parses cells as DataID names and stores each as a long DataID.ID.
        /// </summary>
        public static IProgression InitializeProgressionByTypeName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new System.Exception("Error: no type specified for progression!");

            switch (typeName)
            {
                case "IntTable":
                    return new TableProgression<long>();
                case "StringTable":
                    return new TableProgression<string>();
                case "SparseStep":
                    return new TableProgression<long>(true);
                case "FloatTable":
                    return new TableProgression<double>();
                case "DataIDTable":
                    return new TableProgression<long>(false, typeof(DataID));
                default:
                    throw new System.Exception(string.Format("Error: unknown type specified for progression: {0}", typeName));
            }
        }

        /// <summary>
        /// Merges the progression dictionaries of all loaded records into this one; a key present
        /// in two records makes Add throw.
        /// </summary>
        public void ProcessLoadedRecords(System.Collections.Generic.IEnumerable<object> records)
        {
            // Flatten into our progressions dictionary
            foreach (object record in records)
            {
                foreach (System.Collections.Generic.KeyValuePair<long, IProgression> pair in (record as IProgressionTable).Progressions)
                {
                    Progressions.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Turns each stored ID back into a DataID through the current DataIDService.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DataID> GetIDs()
        {
            System.Collections.Generic.IList<DataID> dataIds = new System.Collections.Generic.List<DataID>();
            foreach (System.Collections.Generic.KeyValuePair<long,IProgression> kvp in Progressions)
            {
                dataIds.Add(DataIDService.Current.GetDataIDByID(kvp.Key));
            }

            return dataIds;
        }
        #endregion

    }


    public static class ProgressionVerifier
    {

        /// <summary>
        /// Checks that a long progression's outputs are IDs of entries in RewardTable, for inputs 0
        /// through the max. DataID.Invalid counts as bad. Only the first bad output is reported,
        /// because the loop breaks on it.
        /// </summary>
        public static void VerifyRewardProgression(DataID progDataID, ErrorCollector ec)
        {
            ProgressionTable progTable = StaticDataProvider.Get<ProgressionTable>();
            IProgression prog = progTable.Get(progDataID);
            if (prog == null)
            {
                ec.Add(string.Format("Unable to find progression [{0}]", progDataID.Name));
                return;
            }

            IProgression<long> rewardsProg = prog as IProgression<long>;

            if (rewardsProg == null)
            {
                ec.Add(string.Format("Unable to do this operation on {0}, expected an IProgression of {1}", prog.GetType(), typeof(long)));
                return;
            }

            RewardTable rewardTable = StaticDataProvider.Get<RewardTable>();
            long maxIndex;
            prog.InqMax(out maxIndex);
            for (long i = 0; i <= maxIndex; i++)
            {
                DataID rewardsDataID = new DataID(rewardsProg.GetValue(i));

                if (rewardTable.Get(rewardsDataID.ID) == null || rewardsDataID == DataID.Invalid)
                {
                    ec.Add(string.Format("Reward {0} does not exist in rewards table and therefore is not a valid reward.", rewardsDataID));
                    break;
                }
            }


        }

        /// <summary>
        /// Looks up the progression by ID, adding an error if it is missing, then runs the overload
        /// below.
        /// </summary>
        public static void VerifyNonDecreasingProgression<T>(DataID progDataID, ErrorCollector ec) where T : System.IComparable
        {
            ProgressionTable progTable = StaticDataProvider.Get<ProgressionTable>();
            IProgression prog = progTable.Get(progDataID);
            if (prog == null)
            {
                ec.Add(string.Format("Unable to find progression [{0}]", progDataID.Name));
                return;
            }

            VerifyNonDecreasingProgression<T>(prog, ec);

        }
        /// <summary>
        /// Compares each output with the one before it for inputs 1 through the max and adds an
        /// error for every drop. For example, outputs 1, 3, 2 give one error at input 2. A
        /// progression with another output type is reported and not scanned.
        /// </summary>
        public static void VerifyNonDecreasingProgression<T>(IProgression prog, ErrorCollector ec) where T : System.IComparable
        {
            IProgression<T> intProg = prog as IProgression<T>;

            if (intProg == null)
            {
                ec.Add(string.Format("Progression is supposed to be an IProgression of {0}, but it is a [ {1} ] instead", typeof(T), prog.GetType()));
                return;
            }


            long maxIndex;
            intProg.InqMax(out maxIndex);
            for (long i = 1; i <= maxIndex; i++)
            {
                T value = intProg.GetValue(i);
                T prevValue = intProg.GetValue(i - 1);
                if (value.CompareTo(prevValue) < 0)
                {
                    ec.Add(string.Format("Progression is supposed to be non-decreasing, but found value [{0}] after value [{1}] for input [{2}]", value, prevValue, i));
                }
            }
        }

        /// <summary>
        /// Same lookup as above, followed by the long-only check below.
        /// </summary>
        public static void VerifyNonZeroAndNonDecreasingProgression(DataID progDataID, ErrorCollector ec)
        {
            ProgressionTable progTable = StaticDataProvider.Get<ProgressionTable>();
            IProgression prog = progTable.Get(progDataID);
            if (prog == null)
            {
                ec.Add(string.Format("Unable to find progression [{0}]", progDataID.Name));
                return;
            }

            VerifyNonZeroAndNonDecreasingProgression(prog, ec);

        }
        /// <summary>
        /// For every input from 0 to the max, rejects outputs of zero or below and any drop from
        /// the previous output. At input 0 the previous output comes from input -1, which
        /// TableProgression and SparseStepProgression both clamp to their first entry, so no drop
        /// can be reported there.
        /// </summary>
        public static void VerifyNonZeroAndNonDecreasingProgression(IProgression prog, ErrorCollector ec)
        {
            IProgression<long> intProg = prog as IProgression<long>;

            if (intProg == null)
            {
                ec.Add(string.Format("Progression is supposed to be an IProgression of type long, but it is a [ {0} ] instead", prog.GetType()));
                return;
            }


            long maxIndex;
            intProg.InqMax(out maxIndex);
            for (long i = 0; i <= maxIndex; i++)
            {
                long value = intProg.GetValue(i);
                if (value <= 0)
                {
                    ec.Add(string.Format("Progression is supposed to be non-zero, but found value [{0}] for input [{1}]", value, i));
                }

                long prevValue = intProg.GetValue(i - 1);
                if (value < prevValue)
                {
                    ec.Add(string.Format("Progression is supposed to be non-decreasing, but found value [{0}] after value [{1}] for input [{2}]", value, prevValue, i));
                }
            }
        }
    }



    [JsonObject(MemberSerialization.OptOut)]
    public class SparseStepProgression<T> : IProgression<T>
    {
        [JsonProperty]
        public DataID DID { get; set; }

        [JsonProperty]
        private System.Collections.Generic.List<SparseStepProgressionEntry<T>> Entries
        {
            get;
            set;
        }

        public SparseStepProgression()
        {
            Entries = new System.Collections.Generic.List<SparseStepProgressionEntry<T>>();
        }

        public object Get(long inputValue)
        {
            return GetValue(inputValue);
        }

        public T GetValue(long inputValue)
        {
            SparseStepProgressionEntry<T> dummy = new SparseStepProgressionEntry<T>();
            dummy.Input = inputValue;

            // Example with entries 0->10, 5->20, 10->30: input 5 matches exactly and gives 20.
            // Input 3 is not found, and the complement of the result, 1, gives 20. Input 12 gives
            // complement 3, which is clamped to 2, so the output is 30. BinarySearch needs the
            // sorted order that Verify checks.
            int idx = Entries.BinarySearch(dummy);
            if (idx < 0)
            {
                //Not an exact match.
                idx = ~idx;
            }

            //Clamp idx to range
            if (idx >= Entries.Count)
                idx = Entries.Count - 1;

            return Entries[idx].Output;
        }

        /// <summary>
        /// Reports the largest entry input, not the entry count.
        /// </summary>
        public bool InqMax(out long max)
        {
            //We have at least one, as enforced when we read
            //the progression in from excel.
            max = Entries[Entries.Count - 1].Input;
            return true;
        }

        private void AddValue(int input, T output)
        {
            SparseStepProgressionEntry<T> entry = new SparseStepProgressionEntry<T>() { Input = input, Output = output };
            Entries.Add(entry);
        }

        /// <summary>
        /// Throws rather than reporting to an ErrorCollector. It throws when there are no entries,
        /// or when any input is not greater than the one before, e.g. inputs 2, 2 or 5, 3.
        /// </summary>
        public void Verify()
        {
            if (Entries.Count == 0)
            {
                throw new System.Exception("Empty sparse step progression!");
            }

            long prev = 0;
            bool hasPrev = false;
            foreach (SparseStepProgressionEntry<T> cur in Entries)
            {
                if (hasPrev)
                {
                    if (cur.Input <= prev)
                        throw new System.Exception(string.Format("SparseStep table entries have to have strictly increasing inputs! Found {0} after {1}", cur.Input, prev));    
                }
                prev = cur.Input;
                hasPrev = true;
            }
        }

        /// <summary>
        /// Row startRow holds the inputs and row startRow + 1 the matching outputs, column by
        /// column from column 2; reading stops at the first empty input cell. Inputs must parse as
        /// int, and outputs are converted with the invariant culture. Error messages give the
        /// column as c + 1.
        /// </summary>
        public void ReadFromExcelWorksheet(string[,] worksheet, int startRow)
        {
            int numColumns = worksheet.GetLength(1);

            //first two columns are the progression Name and Type
            for (int c = 2; c < numColumns; c++)
            {
                string valueString = worksheet[startRow, c];
                if (valueString == null)
                    return;

                string outputString = worksheet[startRow + 1, c];

                int inputValue;
                if (!int.TryParse(valueString, out inputValue))
                {
                    throw new System.Exception(string.Format("Invalid input value [{0}] found in SparseStepProgression - number expected in column {1}", valueString, c + 1));
                }

                T outputValue;
                try
                {
                    outputValue = (T)System.Convert.ChangeType(outputString, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(string.Format("Unable to convert output value [{0}] to the appropriate type in SparseStepProgression for input [{1}] in column {2}\n{3}", outputString, inputValue, c + 1, e));
                }

                AddValue(inputValue, outputValue);

            }
        }

        /// <summary>
        /// Expands the steps into a dense list indexed by input. Example with entries 2-&gt;A,
        /// 4-&gt;B, 7-&gt;C: indices 0 to 2 get A, indices 3 and 4 get B, and one C is appended at
        /// index 5. A TableProgression clamps inputs past the end to that last C, which matches
        /// GetValue.
        /// </summary>
        public void FillTableEntries(System.Collections.Generic.List<T> o_entries)
        {
            int cur = 0;
            // Any previous contents of the target list are discarded.
            o_entries.Clear();

            if (!Entries.Any())
                return;

            for (int i = 0; i < Entries.Count - 1; ++i)
            {
                var entry = Entries[i];
                for (; cur <= entry.Input; ++cur)
                    o_entries.Add(entry.Output);
            }

            o_entries.Add(Entries[Entries.Count - 1].Output);
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class SparseStepProgressionEntry<T> : System.IComparable<SparseStepProgressionEntry<T>>
    {
        public int CompareTo(object obj)
        {
            // A null entry sorts before any entry; an object of another type throws on the cast.
            if (obj == null)
                return 1;

            SparseStepProgressionEntry<T> other = (SparseStepProgressionEntry<T>)obj;
            return CompareTo(other);
        }
        public int CompareTo(SparseStepProgressionEntry<T> other)
        {
            if (other == null)
                return 1;

            return Input.CompareTo(other.Input);
        }
        [JsonProperty]
        public long Input { get; set; }
        [JsonProperty]
        public T Output { get; set; }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class TableProgression<T> : IProgression<T>
    {
        [JsonProperty]
        public DataID DID { get; set; }

        [JsonProperty(ItemConverterType = typeof(ItemToStringConverter))]
        private System.Collections.Generic.List<T> Entries
        {
            get;
            set;
        }

        /// <summary>
        /// When set, ReadFromExcelWorksheet parses the two-row sparse-step layout and expands it.
        /// </summary>
        private readonly bool m_sparseStep = false;

        /// <summary>
        /// Type the worksheet cells are parsed as. It differs from T for DataIDTable, where DataID
        /// names are parsed and stored as long IDs.
        /// </summary>
        private System.Type representedType = typeof(T);

        /// <summary>
        /// Marked as the constructor Json.NET uses when deserializing.
        /// </summary>
        [JsonConstructor]
        public TableProgression(bool sparseStep = false, System.Type repType = null)
        {
            m_sparseStep = sparseStep;
            Entries = new System.Collections.Generic.List<T>(10);
            if (repType != null)
                representedType = repType;
            else
                representedType = typeof(T);

        }

        /// <summary>
        /// Wraps the given list directly, so the table shares it with the caller. The sparse flag
        /// stays false and the parse type stays T.
        /// </summary>
        public TableProgression(DataID id, System.Collections.Generic.List<T> data)
        {
            DID = id;
            Entries = data;
        }

        public object Get(long inputValue)
        {
            return GetValue(inputValue);
        }

        /// <summary>
        /// Clamps the input. With three entries, -1 and 0 give Entries[0], 1 gives Entries[1] and 9
        /// gives Entries[2]. An empty table gives default(T).
        /// </summary>
        public T GetValue(long inputValue)
        {
            if (Entries.Count == 0)
                return default(T);
            else if (inputValue >= Entries.Count)
                return Entries[Entries.Count - 1];
            else if (inputValue <= 0)
                return Entries[0];
            return Entries[(int)inputValue];
        }

        public bool InqMax(out long max)
        {
            // An empty table reports -1, so verifier loops from 0 to the max do not run.
            max = Entries.Count - 1;
            return true;
        }

        /// <summary>
        /// Grows the list with default(T) until the index exists. For example, with two entries,
        /// input 4 adds three slots (indices 2, 3 and 4) before index 4 is set. Inputs that were
        /// skipped keep default(T).
        /// </summary>
        private void AddValue(int input, T output)
        {
            if (input >= Entries.Count)
            {
                int extraEntriesNeeded = input - (Entries.Count - 1);
                for(int i = 0; i < extraEntriesNeeded; ++i)
                {
                    Entries.Add(default(T));
                }
            }

            Entries[input] = output;
        }


        public void Verify()
        {

        }

        public void ReadFromExcelWorksheet(string[,] worksheet, int startRow)
        {
            if (m_sparseStep)
            {
                ReadSparseStep(worksheet, startRow);
                return;
            }

            // Column c holds the output for input c - 2, and the first empty cell ends the row.
            int numColumns = worksheet.GetLength(1);

            //first two columns are the progression Name and Type
            for (int c = 2; c < numColumns; c++)
            {
                string colString = worksheet[startRow, c];
                if (colString == null)
                    return;

                T col;
                try
                {
                    col = (T)TryGetTypedProgressionObjectFromString(representedType, colString);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(string.Format("Unable to convert value [{0}] to the appropriate type for level [{1}] in column {2}\n{3}", colString, c - 1, c + 1, e));
                }
                AddValue(c - 2, col);
            }
        }

        /// <summary>
        /// Parses one cell into the given type. Empty text becomes null for string,
        /// DataID.Invalid.ID for DataID and the type's default for everything else. DataID names
        /// are resolved or created and returned as long IDs, and enum names go through Enum.Parse.
        /// Everything else goes through Convert.ChangeType with the invariant culture, using the
        /// underlying type for nullables. Any failure is rethrown with the text and the target
        /// type.
        /// </summary>
        public static object TryGetTypedProgressionObjectFromString(System.Type typeDesired, string inputString)
        {
            object outputObj = null;
            try
            {
                if (typeDesired == typeof(string))
                {
                    if (string.IsNullOrEmpty(inputString))
                        return null;
                    else
                        return inputString;
                }
                else if (typeDesired == typeof(DataID))
                {
                    if (string.IsNullOrEmpty(inputString))
                        outputObj = DataID.Invalid.ID;
                    else
                        outputObj = DataID.GetOrCreate(inputString).ID;
                }
                else if (TryGetEnumValue(typeDesired, inputString, out outputObj))
                {

                }
                else
                {
                    //convert others - nulls of all types except for strings are defaults!
                    if (string.IsNullOrEmpty(inputString))
                        outputObj = typeDesired.GetDefaultValue();
                    else
                    {
                        //test for nullable
                        System.Type undType = System.Nullable.GetUnderlyingType(typeDesired);
                        if (undType == null)
                        {
                            outputObj = System.Convert.ChangeType(inputString, typeDesired, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            if(!string.IsNullOrEmpty(inputString))
                                outputObj = System.Convert.ChangeType(inputString, undType, CultureInfo.InvariantCulture);
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format("Error: Object could not be converted to the desired type [{0}]: [{1}]",inputString, typeDesired), e);
            }

            return outputObj;
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException both for a non-enum type and for text that names no
        /// member. Either case returns false, and the caller then tries the general conversion.
        /// </summary>
        private static bool TryGetEnumValue(System.Type fieldType, string stringValue, out object enumValue)
        {
            try
            {
                enumValue = System.Enum.Parse(fieldType, stringValue);
                return true;
            }
            catch (System.ArgumentException)
            {
                enumValue = null;
                return false;
            }
        }

        /// <summary>
        /// The sparse form is only a parsing step. It is read, verified (which throws on an empty
        /// or unsorted row) and expanded into Entries; only the dense list is kept.
        /// </summary>
        private void ReadSparseStep(string[,] worksheet, int startRow)
        {
            SparseStepProgression<T> sparseStepProg = new SparseStepProgression<T>();
            sparseStepProg.ReadFromExcelWorksheet(worksheet, startRow);
            sparseStepProg.Verify();
            sparseStepProg.FillTableEntries(Entries);
        }
    }
}
