using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Every static data table that has Data ID's that nother static data tables (or game objects, or any type
    /// that might have a data id for that matter) depends should implement IDataDependencyProvider.  When
    /// that static data is disco-ed, tools will need to know in advance what ID's that data will disco into.
    /// This is because disco order matters, and currently there is no way of retroactively updating a reference
    /// once a data id is set.  For example, if we are disco'ing buildings, each building has a require
    /// tech, and this reference to the tech must be set when the building data is assigned.  If the tech
    /// has not yet been discovered yet, the tech table has not be discovered yet, and thus the data id
    /// for the tech is unknown, so it is not set.  This is a problem, because the tech table has not been
    /// discovered yet, and we've already discovered the building table, thus we cannot circle back and set
    /// the building's require tech.
    /// 
    /// The solution to this problem is to have the datatables that others stables depend on information from implement dependency.  THEN
    /// tools can take this information and determine a sensible ordering for when disco happens
    /// </summary>
    public interface IDataDependencyProvider
    {
        /// <summary>
        /// Information about what this tables's data depends on
        /// </summary>
        IEnumerable<DependentDataEntry> GetDependentData();
    }
}
