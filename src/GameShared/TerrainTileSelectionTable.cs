/*
 * Builds a lookup from the terrain types at a tile's four corners to the display tile prefab that
 * renders them, read row by row from the CornersToTiles sheet. It implements the importer directly
 * rather than relying on attribute-driven reading. ImportWorksheets parses the corner columns and
 * records an error and skips any row whose terrain names do not parse. It wraps any other failure
 * with sheet and row context. GetIDs exposes one ID per corner combination, and Verify performs no
 * checks.
 */
using System;
using System.Collections.Generic;
using GameShared.MapGeneration;
using Newtonsoft.Json;

namespace GameShared
{
    using GameShared.Map;

    [JsonObject(MemberSerialization.OptIn)]
    public class TerrainTileSelectionTable : IWorksheetImporter, ISimpleStaticDataTable
    {
        private static readonly string WORKSHEET_NAME = "CornersToTiles";

        private static readonly string BOTTOM_RIGHT = "Bottom Right";
        private static readonly string BOTTOM_LEFT = "Bottom Left";
        private static readonly string TOP_LEFT = "Top Left";
        private static readonly string TOP_RIGHT = "Top Right";
        private static readonly string TILE_PREFAB = "Tile Prefab";

        /// <summary>
        /// Header set passed to WorksheetReader.Create, naming the five columns this table reads.
        /// </summary>
        private static readonly HashSet<string> WORKSHEET_HEADERS = new HashSet<string>()
        {
            BOTTOM_RIGHT,
            BOTTOM_LEFT,
            TOP_LEFT,
            TOP_RIGHT,
            TILE_PREFAB,
        };

        //maps corner information to tile types and models
        [JsonProperty]
        public IDictionary<TerrainCorners, TerrainDisplayTile> TileCornerInfo { get; private set; }

        public TerrainTileSelectionTable()
        {
            TileCornerInfo = new Dictionary<TerrainCorners, TerrainDisplayTile>();
        }

        public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
        {
            WorksheetReader reader = WorksheetReader.Create(worksheets, WORKSHEET_NAME, WORKSHEET_HEADERS);
            try
            {
                while (reader.Advance())
                {
                    // Stays null only on the catch path, which continues before the dictionary
                    // insert.
                    TerrainCorners corners = null;
                    try
                    {
                        string bottomRight = reader.GetStringNotNull(BOTTOM_RIGHT);
                        // Case-sensitive parse; an unknown name throws and is caught below as an
                        // error for this row only.
                        TerrainType br = (TerrainType)Enum.Parse(typeof(TerrainType), bottomRight);

                        string bottomLeft = reader.GetStringNotNull(BOTTOM_LEFT);
                        TerrainType bl = (TerrainType)Enum.Parse(typeof(TerrainType), bottomLeft);

                        string topLeft = reader.GetStringNotNull(TOP_LEFT);
                        TerrainType tl = (TerrainType)Enum.Parse(typeof(TerrainType), topLeft);

                        string topRight = reader.GetStringNotNull(TOP_RIGHT);
                        TerrainType tr = (TerrainType)Enum.Parse(typeof(TerrainType), topRight);

                        // The constructor order is bottom right, bottom left, top left, top right,
                        // the same order as the reads above.
                        corners = new TerrainCorners(br, bl, tl, tr);
                    }
                    catch(Exception e)
                    {
                        ec.Add(string.Format("Unable to convert to Terrain Type: [{0}] near line {1}", e.Message,reader.CurrentRow));
                        continue;
                    }

                    // Read outside the inner try, so any exception here is not treated as a row
                    // error; it reaches the outer catch and ends the import.
                    DataID tileID = reader.GetDataID(TILE_PREFAB);
                    TerrainDisplayTile tile = new TerrainDisplayTile(tileID);

                    // Add throws on a repeated corner combination, which also ends the import
                    // through the outer catch.
                    TileCornerInfo.Add(corners, tile);
                }
            }
            catch(System.Exception e)
            {
                // Only the message text is carried into the new exception, so the original stack
                // trace is not kept.
                throw new Exception(string.Format("Sheet {0}, Row {1}\n{2}", reader.SheetName, reader.GetCurrentRowName(), e.Message));
            }
        }

        public void Verify(ErrorCollector ec)
        {
            return;
        }

        public IEnumerable<DataID> GetIDs()
        {
            IList<DataID> results = new List<DataID>();
            foreach(var kvp in TileCornerInfo)
            {
                // Each ID is built from the corners' string form, so its text depends on
                // TerrainCorners.ToString.
                results.Add(new DataID(kvp.Key.ToString()));
            }
            return results;
        }
    }
}
