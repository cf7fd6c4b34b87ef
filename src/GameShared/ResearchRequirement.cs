/*
 * Tech prerequisite whose verification adds, after the base positive-level check, that the
 * required level does not exceed the prerequisite tech's MaxRanks.
 */
namespace GameShared
{
    public class ResearchRequirement : LeveledRequirement<Tech, TechTable> {         
        protected override void VerifyInternal(Tech currentObject, TechTable parentTable, Tech prerequisite, ErrorCollector ec)
        {
            base.VerifyInternal(currentObject, parentTable, prerequisite, ec);
            if (prerequisite.MaxRanks < Level) { ec.Add(string.Format("Level requirement ({0}) exceeds prerequisite {1} max rank ({2})",Level, prerequisite.DID.Name, prerequisite.MaxRanks)); }
        }
    }    
}
