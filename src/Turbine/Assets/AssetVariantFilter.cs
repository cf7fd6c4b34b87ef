/*
 * A named filter identified by a Guid that holds filter properties, at most one per kind as judged
 * by IsSameAs. It matches a configuration only when every property matches. Equality and hashing
 * use the Id alone. Outside code sees the properties through a read-only wrapper and changes them
 * with AddProperty and RemoveProperty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Turbine.Assets
{
    public class AssetVariantFilter : ICloneable
    {
        private Guid id;
        private string name;
        private IList<AssetVariantFilterProperty> properties = new List<AssetVariantFilterProperty>();
        /// <summary>
        /// Created lazily. It wraps the same list rather than a copy, so later additions and
        /// removals show through it.
        /// </summary>
        private IList<AssetVariantFilterProperty> readOnlyProperties;

        public Guid Id
        {
            get
            {
                return id;
            }
            private set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;
            }
        }

        public IList<AssetVariantFilterProperty> Properties
        {
            get
            {
                if (readOnlyProperties == null)
                {
                    readOnlyProperties = new ReadOnlyCollection<AssetVariantFilterProperty>(properties);
                }

                return readOnlyProperties;
            }
        }

        public AssetVariantFilter()
        {
            Id = Guid.NewGuid();
        }

        public AssetVariantFilter(string name)
        {
            Id = Guid.NewGuid();
            Name = name;
        }

        /// <summary>
        /// Restores a filter under a known id, so it compares equal to other filters with that id.
        /// </summary>
        public AssetVariantFilter(string name, Guid id)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Two filters with the same Id are equal even when their names or properties differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            AssetVariantFilter assetVariantFilter = obj as AssetVariantFilter;
            return assetVariantFilter != null && Id.Equals(assetVariantFilter.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// The clone gets a new Guid from the name-only constructor, so it is not Equal to the
        /// original. Each property is copied through its own Clone.
        /// </summary>
        public AssetVariantFilter Clone()
        {
            AssetVariantFilter clonedAssetVariantFilter = new AssetVariantFilter(Name);
            foreach (AssetVariantFilterProperty property in Properties)
            {
                clonedAssetVariantFilter.properties.Add(property.Clone());
            }

            return clonedAssetVariantFilter;
        }

        /// <summary>
        /// True when no property fails to match, so a filter with no properties matches every
        /// configuration.
        /// </summary>
        public bool IsMatchFor(Configuration configuration)
        {
            return
                !Properties
                .Where(property => !property.IsMatchFor(configuration))
                .Select(property => true)
                .Any();
        }

        /// <summary>
        /// By default IsSameAs compares types only, so any property of the same type counts as
        /// present, whatever its values.
        /// </summary>
        public bool HasProperty(AssetVariantFilterProperty property)
        {
            Guard.Argument.IsNotNull(property, "property");

            return
                Properties
                .Where(existingProperty => existingProperty.IsSameAs(property))
                .Select(existingProperty => true)
                .Any();
        }

        public void AddProperty(AssetVariantFilterProperty property)
        {
            Guard.Argument.IsNotNull(property, "property");

            if (HasProperty(property))
            {
                throw new ArgumentException(
                    string.Format(
                        "The asset variant filter \"{0}\" already has an asset variant filter property of type \"{1}\".",
                        Name,
                        property.GetType()),
                        "property");
            }

            properties.Add(property);
        }

        /// <summary>
        /// Unlike AddProperty, this uses the list's Contains, which relies on the property's Equals
        /// (reference equality unless overridden). It throws when the property is absent.
        /// </summary>
        public void RemoveProperty(AssetVariantFilterProperty property)
        {
            if (!properties.Contains(property))
            {
                throw new ArgumentException(
                    string.Format(
                        "The asset variant filter \"{0}\" does not contain the specified property.",
                        Name),
                        "property");
            }

            properties.Remove(property);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
