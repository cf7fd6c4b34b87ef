/*
 * Reads and writes an indexer property through reflection. Before a get, and in CanGetValue and
 * CanSetValue, the indices are checked against the source wherever a check is possible: a custom
 * validator, an array, a non-generic list, or a generic type implementing IList<> addressed by one
 * int. Anything else is assumed valid and left to the indexer itself. GetValue returns
 * Value.Undefined instead of calling the indexer when the check fails. Both accessors unwrap
 * TargetInvocationException and rethrow its inner exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Turbine.Collections;
using Turbine.Collections.NonGeneric;

namespace Turbine.Reflection {
    public class ReflectionIndexerElementAccessor : ElementAccessor {
        public PropertyInfo IndexerProperty { get; }

        public ReflectionIndexerElementAccessor(PropertyInfo indexerProperty) {
            Guard.Argument.IsNotNull(indexerProperty, nameof(indexerProperty));
            Guard.Argument.IsTrue(indexerProperty.IsIndexer(), nameof(indexerProperty), "Property info must be an indexer property info.");
            IndexerProperty = indexerProperty;
        }

        /// <summary>
        /// A null source is never valid.
        /// </summary>
        private bool IsValidIndices(object source, object[] indices) {
            if(source == null) return false;
            // If we can validate the indices ourselves, we will do so (although only one dimension can be validated)
            if(source is IIndexValidator iiv)
                return iiv.IsValidIndex(indices);
            if(source is System.Array ary)
                return ary.IsValidIndex(indices);
            // The generic branch only applies to types that are not a non-generic IList. For a
            // type implementing only IList<string> with indices {3}, it calls
            // IListExtensions.IsValidIndex<string>(source, 3) by reflection, using the source
            // type's first generic argument.
            if(indices != null && indices.Length == 1 && indices[0] is int i) {
                if(source is IList il)
                    return il.IsValidIndex(i);
                var type = source.GetType();
                var ti = type.GetTypeInfo();
                var gas = ti.GetGenericArguments();
                if(gas != null && gas.Length > 0) {
                    var gtd = ti.GetGenericTypeDefinition();
                    if(type.ImplementsGeneric(typeof(IList<>))) {
                        var ga = gas[0];
                        return (bool)typeof(Turbine.Collections.IListExtensions).GetTypeInfo().GetMethod("IsValidIndex").MakeGenericMethod(ga).Invoke(null, new object[] { source, i });
                    }
                }
            }
            // No check applies here, for example a string key on a dictionary, so the index is
            // accepted and the indexer decides.
            return true;
        }

        public override IEnumerable<Attribute> GetAttributes(object source) {
            return IndexerProperty.GetCustomAttributes(true).Cast<Attribute>();
        }

        public override bool CanGetValue(object source, object[] indices) {
            return IndexerProperty.CanRead && IsValidIndices(source, indices);
        }

        public override bool CanSetValue(object source, object[] indices) {
            return IndexerProperty.CanWrite && IsValidIndices(source, indices);
        }

        /// <summary>
        /// Returns the same type whatever the source and indices.
        /// </summary>
        public override Type GetElementType(object source, object[] indices) {
            // The element type is the indexer's value type.
            return IndexerProperty.PropertyType;
        }

        public override object GetValue(object source, object[] indices) {
            if(!CanGetValue(source, indices)) return Value.Undefined;
            try {
                return IndexerProperty.GetValue(source, indices);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
                return null;
            }
        }

        /// <summary>
        /// SetValue calls the indexer without the index check, so a bad index surfaces as the
        /// indexer's own exception.
        /// </summary>
        public override void SetValue(object source, object[] indices, object value) {
            try {
                IndexerProperty.SetValue(source, value, indices);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
            }
        }
    }
}
