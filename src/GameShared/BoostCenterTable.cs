/*
 * Holds all boost center categories. GetEntries exposes the stored categories for iteration, and
 * Verify adds nothing beyond the base checks.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
    /// <summary>
    /// Contains all available boost categories in the game
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BoostCenterTable : StaticDataObjectTable<BoostCenterCategory>
    {
        public IEnumerable<BoostCenterCategory> GetEntries()
        {
            return this.Objects.Values;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }
    }
}
