/*
 * Holds all quests. Its Verify checks that each prerequisite exists and that the prerequisites
 * form no cycle, using a depth-first walk over a shared path list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class QuestTable : StaticDataObjectTable<Quest>
	{
                /// <summary>
                /// Set when the first cycle is found; once it is true, Verify's outer loop stops.
                /// </summary>
                bool circularDetected = false;

                public override void PostProc(ErrorCollector ec)
		{
			base.PostProc(ec);
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			foreach (Quest q in Values)
			{
				if (q.PrerequisiteQuests != null)
				{
					foreach (DataID id in q.PrerequisiteQuests)
					{
						if (Get(id) == null)
						{
							ec.Add(string.Format("Invalid Prereq Quest [{0}] provided for quest [{1}]", id.Name, q.DID.Name));
						}
					}
				}
			}

			// Each quest starts a fresh walk, with itself as the only entry at index 0 of the
			// path.
			var baseList = new List<DataID>();
			int baseIndex = 0;

			foreach (Quest q in Values)
			{
				baseList.Clear();
				baseList.Add(q.DID);
				InnerLoop(ec, baseList, q, baseIndex);
				if (circularDetected)
					break;
			}
		}

                /// <summary>
                /// quests is the current path and index is the position of quest in it. Before each
                /// prerequisite, the path is cut back to index + 1, which drops entries left by the
                /// previous sibling branch. Example: A needs B and B needs A; the path [A, B]
                /// already contains A, so the error lists A, B, A.
                /// </summary>
                private void InnerLoop(ErrorCollector ec, List<DataID> quests, Quest quest, int index)
		{
			int innerIndex = index + 1;
			// PrerequisiteQuests may be null here, as in the null check above.
			if (quest.PrerequisiteQuests == null || quest.PrerequisiteQuests.Count <= 0)
			{
				return;
			}
			foreach (DataID id in quest.PrerequisiteQuests)
			{
				quests.RemoveRange(innerIndex, quests.Count - innerIndex);
                                if (quests.Contains(id))
                                {
                                       StringBuilder s = new StringBuilder();
                                       foreach(var quest1 in quests)
                                       {
                                               s.AppendFormat("{0}\n", quest1.Name);
                                       }
                                       s.Append(id.Name);
                                       ec.Add(string.Format("Circular loop detected [{0}]", s.ToString()));
                                       circularDetected = true;
                                       break;
                               }
                               quests.Add(id);
                               // A prerequisite not in the table was already logged above and
                               // is not followed further.
                               Quest q = Get(id);
                               if (q != null)
                                       InnerLoop(ec, quests, q, innerIndex);
                       }
               }       
       }
}
