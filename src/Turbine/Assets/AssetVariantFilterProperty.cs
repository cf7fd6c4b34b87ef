/*
 * Base for filter conditions. Subclasses provide cloning and matching against a Configuration. By
 * default two properties count as the same when their runtime types are equal.
 */
using System;

namespace Turbine.Assets
{
    public abstract class AssetVariantFilterProperty : ICloneable
    {
        public abstract AssetVariantFilterProperty Clone();

        public abstract bool IsMatchFor(Configuration configuration);

        public virtual bool IsSameAs(AssetVariantFilterProperty property)
        {
            Guard.Argument.IsNotNull(property, "property");

            return GetType() == property.GetType();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
