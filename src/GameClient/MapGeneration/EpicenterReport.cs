/*
 * Builds and serializes a per-epicenter report. EpicenterReport makes one EpicenterReportEntry for
 * each ID in the static epicenter metadata table. Each entry looks up its map coordinate and
 * creates one MapObjectEpicenterEntry per post-processor, tagged with the epicenter subset that
 * contains that epicenter. EpicenterReportCSVSerializer then writes a two-row header, followed by
 * one CSV row per entry, into an in-memory stream. Columns line up only while every entry lists
 * its object entries in the same order as the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using GameShared.Map;
using GameShared.Serialization;
using ToolsShared.MapGeneration;
using Turbine;
using UnityEngine;

namespace GameClient.MapGeneration
{
    public class EpicenterReport
    {
        public List<EpicenterReportEntry> Entries { get; private set; }

        public EpicenterReport(IEnumerable<DynamicPopulationInfoPostProcessor> postProcessors)
        {
            Init(postProcessors);
        }

        /// <summary>
        /// Entries follow the order returned by GetIDs. The postProcessors sequence is enumerated
        /// once for each epicenter ID.
        /// </summary>
        private void Init(IEnumerable<DynamicPopulationInfoPostProcessor> postProcessors)
        {
            Entries = new List<EpicenterReportEntry>();

            DynamicNodeEpicenterMetadataTable metadataTable = StaticDataProvider.Get<DynamicNodeEpicenterMetadataTable>();

            foreach (DataID id in metadataTable.GetIDs())
            {
                EpicenterReportEntry entry = new EpicenterReportEntry(id, postProcessors);
                Entries.Add(entry);
            }
        }
    }

    /// <summary>
    /// Each row has three fixed columns (epicenter name, X, Y), followed by four columns per map
    /// object. These match the four PER_OBJECT_HEADERS labels and the four values
    /// SerializeObjectEntry writes.
    /// </summary>
    public class EpicenterReportCSVSerializer : ISerializer<EpicenterReport>
    {
        private static readonly string EPICENTER_HEADERS = "Epicenter,X,Y,";
        private static readonly string PER_OBJECT_HEADERS = "Expected Avg. Level,Final Avg. Level,Falloff Dist/Level,Average Density,";

        /// <summary>
        /// The writer is flushed but not disposed, because disposing a StreamWriter also closes its
        /// stream, which the caller still needs. Rewinding to 0 lets the caller read the CSV from
        /// the start, and the caller owns the returned stream.
        /// </summary>
        public System.IO.Stream Serialize(EpicenterReport report)
        {
            System.IO.Stream stream = new System.IO.MemoryStream();
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(stream);

            WriteHeader(report, streamWriter);

            foreach (EpicenterReportEntry entry in report.Entries)
            {
                WriteEntry(entry, streamWriter);
            }

            streamWriter.Flush();
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;
        }

        private void WriteHeader(EpicenterReport report, System.IO.StreamWriter streamWriter)
        {
            // The title row is stamped with the local time from DateTime.Now.
            streamWriter.WriteLine(string.Format("Density Map Epicenter Report {0}", System.DateTime.Now));

            // Object names and per-object headers are taken from the first entry only. First
            // throws InvalidOperationException when the report has no entries.
            EpicenterReportEntry first = report.Entries.First();

            // Write the object names
            streamWriter.Write(",,,");
            // The three leading commas skip the Epicenter, X and Y columns. Each name then fills
            // one cell followed by three empty ones, so it sits above its group of four measures.
            // For objects A and B the row reads ",,,A,,,,B,,,,".
            foreach (MapObjectEpicenterEntry objectEntry in first.ObjectEntries)
            {
                streamWriter.Write("{0},,,,", objectEntry.MapObject.Name);
            }
            streamWriter.WriteLine();

            // Write the relevant measures / statistics we care about
            streamWriter.Write(EPICENTER_HEADERS);
            // The loop variable is not read. The four headers are written once per object so this
            // row lines up under the names above.
            foreach (MapObjectEpicenterEntry objectEntry in first.ObjectEntries)
            {
                streamWriter.Write(PER_OBJECT_HEADERS);
            }
            streamWriter.WriteLine();
        }

        private void WriteEntry(EpicenterReportEntry entry, System.IO.StreamWriter streamWriter)
        {
            // Every value is followed by a comma, so each row ends with a trailing separator, just
            // like the header rows.
            streamWriter.Write(string.Format("{0},{1},{2},",
                entry.EpicenterID.Name,
                entry.EpicenterCoord.x,
                entry.EpicenterCoord.y));
            foreach (MapObjectEpicenterEntry objectEntry in entry.ObjectEntries)
            {
                SerializeObjectEntry(objectEntry, streamWriter);
            }
            streamWriter.WriteLine();
        }

        private void SerializeObjectEntry(MapObjectEpicenterEntry entry, System.IO.StreamWriter streamWriter)
        {
            // Levels use default formatting. The falloff keeps up to two decimals and the density
            // up to four, with trailing zeros dropped: 3.5 prints as "3.5" and 0.123456 as
            // "0.1235".
            streamWriter.Write(string.Format("{0},{1},{2:0.##},{3:0.####},",
                entry.ExpectedAverageLevelAtCenter,
                entry.FinalAverageLevelAtCenter,
                entry.DistancePerLevelFalloff,
                entry.AverageDensityNearby));
        }
    }

    public class EpicenterReportEntry
    {
        public DataID EpicenterID { get; private set; }
        public MapCoord EpicenterCoord { get; private set; }
        public List<MapObjectEpicenterEntry> ObjectEntries { get; private set; }

        private Turbine.Logging.ILogger Log { get; set; }

        public EpicenterReportEntry(DataID epicenterID, IEnumerable<DynamicPopulationInfoPostProcessor> postProcessors)
        {
            Log = Turbine.Logging.LogManager.GetLogger<MapObjectEpicenterEntry>();

            EpicenterID = epicenterID;
            Init(postProcessors);
        }

        /// <summary>
        /// Resolved from the service provider on every access, which means once per level modifier
        /// in FindEpicenterSubsetID.
        /// </summary>
        private PostProcessModifiersService modifiersService
        {
            get { return ServiceProvider.Current.GetRequiredService<PostProcessModifiersService>(); }
        }

        private void Init(IEnumerable<DynamicPopulationInfoPostProcessor> postProcessors)
        {
            ObjectEntries = new List<MapObjectEpicenterEntry>();

            // FindLocation throws ArgumentException when the epicenter has no metadata, which
            // aborts this entry and the report being built.
            EpicenterCoord = GetEpicenterCoord(EpicenterID);

            // Every map object
            foreach (DynamicPopulationInfoPostProcessor postProcessor in postProcessors)
            {
                DataID mapObjectID = postProcessor.ObjectID;

                // Yields DataID.Invalid when no subset contains this epicenter; the object entry
                // is still added, so every entry keeps one object per post-processor.
                DataID epicenterObjectSubsetID = FindEpicenterSubsetID(mapObjectID, EpicenterID);

                MapObjectEpicenterEntry entry = new MapObjectEpicenterEntry(mapObjectID, EpicenterID, epicenterObjectSubsetID, postProcessor);
                ObjectEntries.Add(entry);
            }
        }

        private MapCoord GetEpicenterCoord(DataID epicenterID)
        {
            return EpicenterReportUtils.FindLocation(epicenterID);
        }

        /// <summary>
        /// Returns the DID of the first DistanceFromEpicenterValueModifier, among the object's
        /// level modifiers, whose epicenter subset contains this epicenter. Unknown modifier IDs
        /// are logged and skipped, and other modifier kinds are skipped. An object with no
        /// population settings, or with no match, yields DataID.Invalid.
        /// </summary>
        private DataID FindEpicenterSubsetID(DataID mapObject, DataID epicenterID)
        {
            DynamicMapPopulationSettings settings;
            if (!EpicenterReportUtils.TryGetPopulationSettings(mapObject, out settings))
            {
                return DataID.Invalid;
            }

            IPostProcessValueModifier modifier;
            foreach (DataID modifierID in settings.LevelModifiers)
            {
                if (!modifiersService.TryGetModifier(modifierID, out modifier))
                {
                    Log.Error("No postproc modifier with ID: {0} for {1}", modifierID, mapObject);
                    continue;
                }

                DistanceFromEpicenterValueModifier epicenterModifier = modifier as DistanceFromEpicenterValueModifier;
                if (null == epicenterModifier)
                {
                    continue;
                }

                // see if the epicenterID can be found within these epicenters
                EpicenterSubset epicenters = epicenterModifier.Epicenters;
                // The first matching modifier wins, so the order of LevelModifiers decides which
                // subset is reported when several contain the epicenter.
                if (epicenters.Data.ContainsKey(epicenterID))
                {
                    return epicenters.DID;
                }
            }

            return DataID.Invalid;
        }
    }
}
