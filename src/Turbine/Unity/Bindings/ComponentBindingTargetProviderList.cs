/*
 * Presents any number of IComponentBindingTargetProvider instances as one provider while still
 * acting as an ordinary editable list of them. Every IList member forwards directly to the wrapped
 * list, so this class holds no state of its own beyond that list. GetBindingTargets joins the
 * results of all providers in list order, and GetBindingTarget asks the providers in that order
 * and keeps the first non-null answer. List order therefore decides which provider wins when more
 * than one can resolve the same property.
 */
namespace Turbine.Unity.Bindings
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using static Turbine.Guard;
    using Turbine.Bindings;
    using Turbine.Unity.UI;
    /// <summary>
    /// Wrapper for a <see cref="IList{IComponentBindingTargetProvider}"/> that implements <see cref="IComponentBindingTargetProvider"/>.
    /// </summary>
    public class ComponentBindingTargetProviderList : IList<IComponentBindingTargetProvider>, IComponentBindingTargetProvider
    {
        #region Constructor

        /// <summary>
        /// Constructs an <see cref="ComponentBindingTargetProviderList"/> instance.
        /// </summary>
        public ComponentBindingTargetProviderList()
            : this(Enumerable.Empty<IComponentBindingTargetProvider>())
        {
        }

        /// <summary>
        /// Constructs an <see cref="ComponentBindingTargetProviderList"/> instance.
        /// </summary>
        /// <param name="accessorProviders"></param>
        public ComponentBindingTargetProviderList(IList<IComponentBindingTargetProvider> accessorProviders)
        {
            Argument.IsNotNull(accessorProviders, "accessorProviders");
            // The caller's list is kept by reference, not copied, so later changes made through
            // either reference are visible through both.
            this.baseList = accessorProviders;
        }

        /// <summary>
        /// Constructs an <see cref="ComponentBindingTargetProviderList"/> instance.
        /// </summary>
        /// <param name="accessorProviders"></param>
        public ComponentBindingTargetProviderList(IEnumerable<IComponentBindingTargetProvider> accessorProviders)
        {
            // The sequence is copied into a new list, so later changes to the source do not show
            // here. The parameterless constructor also reaches this overload with an empty
            // sequence, which gives an empty provider list.
            this.baseList = new List<IComponentBindingTargetProvider>(accessorProviders);
        }

        /// <summary>
        /// Constructs an <see cref="ComponentBindingTargetProviderList"/> instance.
        /// </summary>
        /// <param name="accessorProviders"></param>
        public ComponentBindingTargetProviderList(params IComponentBindingTargetProvider[] accessorProviders)
        {
            Argument.IsNotNull(accessorProviders, "accessorProviders");
            // ToList copies the array, so later writes to the caller's array do not change this
            // list.
            this.baseList = accessorProviders.ToList();
        }

        #endregion

        #region IList<IComponentBindingTargetProvider>

        /// <inheritdoc/>
        public IComponentBindingTargetProvider this[int index]
        {
            get { return this.baseList[index]; }
            set { this.baseList[index] = value; }
        }

        /// <inheritdoc/>
        public int Count
        {
            get { return this.baseList.Count; }
        }

        /// <inheritdoc/>
        public bool IsReadOnly
        {
            // Mirrors the wrapped list, so whether Add, Insert or Remove succeed depends entirely
            // on that list.
            get { return this.baseList.IsReadOnly; }
        }

        /// <inheritdoc/>
        public void Add(IComponentBindingTargetProvider item)
        {
            this.baseList.Add(item);
        }

        /// <inheritdoc/>
        public void Clear()
        {
            this.baseList.Clear();
        }

        /// <inheritdoc/>
        public bool Contains(IComponentBindingTargetProvider item)
        {
            return this.baseList.Contains(item);
        }

        /// <inheritdoc/>
        public void CopyTo(IComponentBindingTargetProvider[] array, int arrayIndex)
        {
            this.baseList.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc/>
        public IEnumerator<IComponentBindingTargetProvider> GetEnumerator()
        {
            return this.baseList.GetEnumerator();
        }

        /// <inheritdoc/>
        public int IndexOf(IComponentBindingTargetProvider item)
        {
            return this.baseList.IndexOf(item);
        }

        /// <inheritdoc/>
        public void Insert(int index, IComponentBindingTargetProvider item)
        {
            this.baseList.Insert(index, item);
        }

        /// <inheritdoc/>
        public bool Remove(IComponentBindingTargetProvider item)
        {
            return this.baseList.Remove(item);
        }

        /// <inheritdoc/>
        public void RemoveAt(int index)
        {
            this.baseList.RemoveAt(index);
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.baseList.GetEnumerator();
        }

        #endregion
        
        #region Fields

        /// <summary>
        /// List of user-defined <see cref="IComponentBindingTargetProvider"/> instances.
        /// </summary>
        private IList<IComponentBindingTargetProvider> baseList;

        #endregion

        #region IComponentBindingTargetProvider

        /// <inheritdoc/>
        public IEnumerable<IBindingTarget> GetBindingTargets(System.Type componentType)
        {
            // SelectMany is lazy, so the providers are queried only when the result is enumerated,
            // and they are queried again on each enumeration. Targets that several providers
            // return are all kept, including duplicates.
            return this.SelectMany(cbtp => cbtp.GetBindingTargets(componentType));
        }

        /// <inheritdoc/>
        public IBindingTarget GetBindingTarget(System.Type componentType, string propertyName)
        {
            // Evaluation stops at the first non-null result. For example, with providers [A, B],
            // if A resolves the property then B is never called. If the list is empty or every
            // provider returns null, the result is null.
            return this.Select(cbtp => cbtp.GetBindingTarget(componentType, propertyName)).Where(e => e != null).FirstOrDefault();
        }

        #endregion
    }
}
