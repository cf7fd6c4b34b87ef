/*
 * Generic table of power entries that, after the base import, sets each entry's PowerProperty to
 * the table's own PowerProperty. Subclasses override only that property, so one entry type serves
 * several power categories.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PowerTable : StaticDataObjectTable<PowerTableEntry>
    {

        #region Overrides

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            base.ImportWorksheets(importManager, i_worksheets, ec);

            foreach (var pair in this.Objects)
            {
                var powerEntry = pair.Value;
                powerEntry.PowerProperty = this.PowerProperty;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// This property has no setter or initializer here, so a plain PowerTable yields the
        /// default value; each subclass returns a reserved ID.
        /// </summary>
        public virtual DataID PowerProperty
        {
            get;
        }
        #endregion
    }
}
