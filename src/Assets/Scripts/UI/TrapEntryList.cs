/*
 * Exposes, as a bindable list, the entries of a supplied troop list whose static tier equals this
 * component's serialized tier.
 */
using GameClient;
using Turbine.ComponentModel;
using UnityEngine;
using System.Collections.Generic;
using Turbine.Collections;
using GameShared.Combat;
using System.Linq;
using Turbine.Unity;


namespace Assets.Scripts.UI
{
    class TrapEntryList : NotificationMonoBehaviour
    {
        [SerializeField] private int tier = -1;
        private List<TroopEntry> tieredTrapList = new List<TroopEntry>();

        public List<TroopEntry> TieredTrapList
        {
            get { return tieredTrapList; }
            set { SetProperty(ref tieredTrapList, value, nameof(TieredTrapList)); }
        }

        public List<TroopEntry> TrapList
        {
            set
            {
                // A null list is ignored, so the previous filtered result stays in place.
                if (value == null)
                {
                    return;
                }

                // Each assignment builds a new list, so bindings see a replaced list rather than
                // an edited one.
                TieredTrapList = value.Where(x => tier == x.TroopStaticData.Tier).ToList();
            }
        }
    }
}
