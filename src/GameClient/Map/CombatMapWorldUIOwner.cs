/*
 * On Awake, stores itself as the value of the IValueOwner<CombatMapWorldUIOwner> service. Other
 * code can then reach the world UI canvas assigned in the inspector.
 */
using Turbine;
using UnityEngine;
using Turbine.ComponentModel;

namespace GameClient.Map
{
    public class CombatMapWorldUIOwner : MonoBehaviour
    {
        [SerializeField]
        private GameObject worldUICanvas;

        public CombatMapWorldUIOwner()
        {
        }

        public GameObject WorldUICanvas
        {
            get
            {
                return this.worldUICanvas;
            }
        }

        public void Awake()
        {
            IValueOwner<CombatMapWorldUIOwner> attachmentPointCanvasOwner = ServiceProvider.Current.GetRequiredService<IValueOwner<CombatMapWorldUIOwner>>();
            attachmentPointCanvasOwner.Value = this;
        }
    }
}
