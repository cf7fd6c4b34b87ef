using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    // container class that holds helper data about all deco objects that have been constrained so 
    // far in this pass.
    internal class DecoConstrainedObjectsInfo
    {
        // objects whose cost has already been checked
        public HashSet<IMapObject> ObjectsCheckedForCost { get; private set; }

        // we're checking the cost of all of these this pass
        public ICollection<IMapObject> ObjectsToCheckNow { get; private set; }

        // if we end up seeing additional objects, make a note of those.
        public HashSet<IMapObject> NewObjectsToCheck { get; private set; }

        public DecoConstrainedObjectsInfo(ICollection<IMapObject> initialObjectsToCheck)
        {
            ObjectsToCheckNow = initialObjectsToCheck;
            ObjectsCheckedForCost = new HashSet<IMapObject>();
            NewObjectsToCheck = new HashSet<IMapObject>();
        }

        public void NoteObjectContributingCost(IMapObject obj)
        {
            // just make a note that this object contributed to cost and it needs to get checked in the next pass
            if (!ObjectsCheckedForCost.Contains(obj) && !ObjectsToCheckNow.Contains(obj))
            {
                NewObjectsToCheck.Add(obj);
            }
        }

        /// <summary>
        /// This must run after each constraint call; it advances the queue so that only newly noted
        /// objects are checked next.
        /// </summary>
        public void UpdateAfterConstraintCallFinished()
        {
            ObjectsCheckedForCost.UnionWith(ObjectsToCheckNow);
            ObjectsToCheckNow = NewObjectsToCheck;
            NewObjectsToCheck = new HashSet<IMapObject>();
        }

        public bool HasMoreObjectsToCheck()
        {
            return ObjectsToCheckNow.Count > 0;
        }
    }
}
