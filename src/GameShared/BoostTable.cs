/*
 * Checks the boost table after the base checks. Every boost must occupy a distinct slot, and the
 * reserved peace-shield boost must exist and sit in slot 1. Each problem is added to the error
 * collector rather than stopping the check.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;

namespace GameShared
{
	//static resource class
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraImporters(new Type[] { typeof(PropertyModderTable) })]
	public class BoostTable : StaticDataObjectTable<Boost>
	{
		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			Dictionary<Int32, Boost> slotToBoost = new Dictionary<int, Boost>();
			foreach (Boost boost in this.Objects.Values)
			{
				Boost existingBoost;
				if (slotToBoost.TryGetValue(boost.Slot, out existingBoost))
				{
					ec.Add(String.Format("Duplicate slot found - both [{0}] and [{1}] use slot [{2}]", boost.DID.Name, existingBoost.DID.Name, boost.Slot));
				}
				// Overwriting keeps the latest boost seen for each slot. Three boosts sharing slot
				// 5 therefore give two duplicate errors, each naming the boost that held the slot
				// just before.
				slotToBoost[boost.Slot] = boost;
			}

			// make sure that the peace shield is here
			Boost peaceShield;
			if (!this.TryGet(ReservedDataID.BoostPeaceShield, out peaceShield))
			{
				ec.Add(String.Format("[{0}] is required but is missing!", ReservedDataID.BoostPeaceShield.Name));
			}
			else if (peaceShield.Slot != 1)
			{
				ec.Add(String.Format("[{0}] must be in slot 1, but it is instead in slot [{1}]. Don't ever change slots on boosts!", ReservedDataID.BoostPeaceShield.Name, peaceShield.Slot));
			}
		}
	}
}
