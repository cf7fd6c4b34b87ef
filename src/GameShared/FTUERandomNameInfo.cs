/*
 * Holds a list of sample names gathered from numbered Name columns, and reports any record that
 * ends up with no names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    public class FTUERandomNameInfo : StaticDataObject
    {
        [JsonProperty][WorksheetField("{{Name\\d+}}")] public List<string> SampleNames { get; private set; }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            if (SampleNames.Count == 0)
            {
                ec.Add(string.Format("{0}: No names were found in json!", DID.Name));
            }
        }
    }
}
