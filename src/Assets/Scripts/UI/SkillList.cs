/*
 * Builds a grid of skill slots at Awake: skillRowCount row objects under this transform, each
 * holding skillColumnCount slot objects, with slot names numbered across the whole grid.
 */
using System;
using GameShared;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    class SkillList : MonoBehaviour
    {
        // Assign in editor
        public GameObject skillRowPrefab;
        public GameObject skillSlotPrefab;
        public int skillRowCount = 10;
        public int skillColumnCount = 3;

        public void Awake()
        {
            for (var i = 0; i < skillRowCount; ++i)
            {
                var skillRow = Instantiate(skillRowPrefab);
                skillRow.transform.SetParent(transform, false);
                skillRow.name = String.Format("{0}{1}", skillRowPrefab.name, i);

                for (var j = 0; j < skillColumnCount; ++j)
                {
                    // Row-major index: with 3 columns, row 2 column 1 is slot 7, so slot names
                    // never repeat between rows.
                    var skillSlotNumber = (i * skillColumnCount) + j;

                    var skillSlot = Instantiate(skillSlotPrefab);
                    skillSlot.transform.SetParent(skillRow.transform, false);
                    skillSlot.name = String.Format("{0}{1}", skillSlotPrefab.name, skillSlotNumber);
                }
            }
        }
    }
}
