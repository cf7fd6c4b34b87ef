/*
 * List of selectors that matches a component when any one of its selectors does; all list
 * operations are passed to a backing list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    public class SelectorList : IList<ISelector>, ISelectorBase
    {
        public SelectorList()
        {
            this.baseList = new List<ISelector>();
        }

        /// <summary>
        /// The given list is kept by reference, not copied, so changes made through this wrapper or
        /// through the original list are visible in both.
        /// </summary>
        public SelectorList(IList<ISelector> baseList)
        {
            Guard.Argument.IsNotNull(baseList, "baseList");
            this.baseList = baseList;
        }

        /// <summary>
        /// Unlike the list constructor, this copies the items into a new List; a null sequence
        /// makes ToList throw ArgumentNullException.
        /// </summary>
        public SelectorList(IEnumerable<ISelector> items)
        {
            baseList = items.ToList();
        }

        public ISelector this[int index]
        {
            get { return baseList[index]; }
            set { baseList[index] = value; }
        }

        public int Count
        {
            get { return baseList.Count; }
        }

        public bool IsReadOnly
        {
            // Follows the backing list, so wrapping a read-only list makes this wrapper read-only
            // too.
            get { return baseList.IsReadOnly; }
        }

        /// <summary>
        /// Checks the selectors in list order and stops at the first match; an empty list matches
        /// nothing and returns false.
        /// </summary>
        public bool IsMatch(Component component, object context = null)
        {
            for (int i = 0; i < baseList.Count; i++)
            {
                if (baseList[i].IsMatch(component, context))
                    return true;
            }

            return false;
        }

        public void Add(ISelector item)
        {
            baseList.Add(item);
        }

        public void Clear()
        {
            baseList.Clear();
        }

        public bool Contains(ISelector item)
        {
            return baseList.Contains(item);
        }

        public void CopyTo(ISelector[] array, int arrayIndex)
        {
            baseList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ISelector> GetEnumerator()
        {
            return baseList.GetEnumerator();
        }

        public int IndexOf(ISelector item)
        {
            return baseList.IndexOf(item);
        }

        public void Insert(int index, ISelector item)
        {
            baseList.Insert(index, item);
        }

        public bool Remove(ISelector item)
        {
            return baseList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            baseList.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return baseList.GetEnumerator();
        }

        /// <summary>
        /// The internal base list.
        /// </summary>
        private IList<ISelector> baseList;
    }
}
