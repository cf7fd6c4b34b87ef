/*
 * Unity component linking a map object to its scene object; OnSelected plays the selection
 * animation and sound for the object's type ID, or for DataID.Invalid when no object is set.
 */
using GameShared;
using GameShared.Map;
using UnityEngine;

namespace GameClient
{
    public class Monster : MonoBehaviour
    {
        private MonsterSelectionPlayAnimation monsterAnimationComponent;

        #region Public

        public IMapObject MapObject { get; set; }

        public DataID MonsterID
        {
            get
            {
                return MapObject == null ? DataID.Invalid : MapObject.TypeID;
            }
        }

        #endregion Public

        #region LifeCycle

        void Awake()
        {
            monsterAnimationComponent = GetComponent<MonsterSelectionPlayAnimation>();
        }

        #endregion LifeCycle


        #region EventHandlers

        public void OnSelected()
        {
            monsterAnimationComponent.PlayMonsterAnimationWithSfx(MonsterID);
        }

        #endregion EventHandlers
    }
}
