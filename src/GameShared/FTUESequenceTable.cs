/*
 * Holds every FTUESequence and picks which one a client should run. ImportWorksheets reads rows
 * from the sequence sheet into the table, keyed by data ID. The lookup methods then choose a
 * sequence by client version, by the local build flag or by the default flag. Verify requires
 * exactly one default and exactly one local build default among all sequences.
 */
using System.Collections.Generic;
using System.IO;
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class FTUESequenceTable : StaticDataObjectTable<FTUESequence>
    {
        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // The temporary instance serves only to supply the sheet name; the header set comes
            // from FTUESequence's worksheet fields, so the reader knows which columns to expect.
            FTUESequence TempObject = new FTUESequence();
            HashSet<string> Headers = new HashSet<string>();
            WorksheetUtils.GetColumnHeaderNames(typeof(FTUESequence), Headers);

            WorksheetReader Reader = WorksheetReader.Create(i_worksheets, TempObject.MainSheet, Headers);
            ReadObjects<FTUESequence>(Reader, ec, AddObject);
			// Post-processing runs once, after every row has been added.
			PostProc(ec);
        }

        void AddObject(FTUESequence staticObject)
        {
            Objects.Add(staticObject.DID.ID, staticObject);

        }

        public FTUESequence GetSequenceForClientVersion(int clientVersion)
        {
            // Picks the sequence with the highest MinClientVersion not above clientVersion,
            // ignoring those at 0 or below. With minimums 0, 100 and 200 and a client version of
            // 150, it returns the 100 one. Ties keep the first sequence found, and null comes back
            // when none qualify.
            FTUESequence latestSequence = null;
            foreach(FTUESequence sequence in Values)
            {
                if(clientVersion < sequence.MinClientVersion)
                {
                    continue;
                }
                if (clientVersion >= sequence.MinClientVersion && sequence.MinClientVersion > 0)
                {
                    if(latestSequence == null || sequence.MinClientVersion > latestSequence.MinClientVersion)
                    {
                        latestSequence = sequence;
                    }
                }
            }
            return latestSequence;
        }

        public FTUESequence GetLocalBuildFallbackSequence()
        {
            // Returns the first flagged sequence in enumeration order, or null; Verify is what
            // checks that only one is flagged.
            foreach(FTUESequence sequence in Values)
            {
                if(sequence.LocalBuildDefault)
                {
                    return sequence;
                }
            }
            return null;
        }

        public FTUESequence GetDefaultSequence()
        {
            // Same first-match rule as the local build lookup, applied to the Default flag.
            foreach (FTUESequence sequence in Values)
            {
                if (sequence.Default)
                {
                    return sequence;
                }
            }
            return null;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            FTUESequence defaultSequence = null;
            foreach (FTUESequence sequence in Values)
            {
                // Each extra default is reported against the previous one, and the last flagged
                // sequence ends up in the variable.
                if (!sequence.Default) continue;
                if (defaultSequence != null)
                {
                    ec.Add(string.Format("Attempted to set {0} to default but {1} already set to be default.", sequence.DID.Name, defaultSequence.DID.Name));
                }
                defaultSequence = sequence;
            }

            if (defaultSequence == null)
                ec.Add("No default sequence set");


            FTUESequence localDefault = null;
            foreach (FTUESequence sequence in Values)
            {
                if (!sequence.LocalBuildDefault) continue;
                if (localDefault != null)
                {
                    ec.Add(string.Format("Attempted to set {0} to local default but {1} already set to be local default.", sequence.DID.Name, localDefault.DID.Name));
                }
                localDefault = sequence;
            }

            if (localDefault == null)
                ec.Add("No local default sequence set");
        }
    }
}
