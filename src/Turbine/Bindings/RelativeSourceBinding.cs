/*
 * Supplies a source object found relative to the object being bound, read from the update
 * context's ObjectStack: in Self mode it is the top object, in FindAncestor mode an ancestor. The
 * value is only recomputed in UpdateBindings, and ValueChanged is raised only when the result
 * differs by reference from the cached value.
 */
using System;

namespace Turbine.Bindings
{
    public class RelativeSourceBinding : SourceBinding
    {
        public static readonly IBindingTarget AncestorLevelProperty = PropertyBindingTarget.Register<RelativeSourceBinding>(nameof(AncestorLevel));
        public static readonly IBindingTarget AncestorTypeProperty  = PropertyBindingTarget.Register<RelativeSourceBinding>(nameof(AncestorType));
        public static readonly IBindingTarget ModeProperty          = PropertyBindingTarget.Register<RelativeSourceBinding>(nameof(Mode));

        public int AncestorLevel
        {
            get => ancestorLevel;
            set => SetProperty(ref ancestorLevel, value, nameof(AncestorLevel), InvalidateCachedValue);
        }
        
        public Type AncestorType
        {
            get => ancestorType;
            set => SetProperty(ref ancestorType, value, nameof(AncestorType), InvalidateCachedValue);
        }

        public RelativeSourceMode Mode
        {
            get => mode;
            set => SetProperty(ref mode, value, nameof(Mode), InvalidateCachedValue);
        }

        private int ancestorLevel = 1;
        private Type ancestorType = typeof(object);
        private RelativeSourceMode mode = RelativeSourceMode.Self;

        public override void UpdateBindings(UpdateBindingsContext context)
        {
            if (IsDisposed)
            {
                return;
            }
            
            base.UpdateBindings(context);
            
            object value = null;
            
            switch (Mode)
            {
                case RelativeSourceMode.FindAncestor:
                {
                    object current = context.ObjectStack.Peek();
                    int    level   = AncestorLevel;

                    // Checks entries from index Count - 2 down to 0, skipping the last entry, and
                    // each entry assignable to AncestorType counts level down. With AncestorLevel
                    // 2 and matches at indexes 3 and 1, index 3 takes level to 1 and index 1 takes
                    // it to 0, so the entry at index 1 is chosen.
                    for (int i = context.ObjectStack.Count - 2; i >= 0; i--)
                    {
                        object ancestor = context.ObjectStack[i];
                        if (AncestorType.IsAssignableFrom(ancestor.GetType()))
                        {
                            if (--level <= 0)
                            {
                                current = ancestor;
                                break;
                            }
                        }
                    }
                    
                    // Too few matches leave level above zero, which gives null. With AncestorLevel
                    // 0 or less and no match, the top object itself is returned.
                    value = (level <= 0) ? current : null;
                    break;
                }

                case RelativeSourceMode.PreviousData:
                {
                    throw new NotImplementedException();
                }

                case RelativeSourceMode.Self:
                {
                    value = context.ObjectStack.Peek();
                    break;
                }

                case RelativeSourceMode.TemplatedParent:
                {
                    throw new NotImplementedException();
                }
            }

            // != compares object references here, so an equal but distinct instance still counts
            // as a change.
            if (CachedValue != value)
            {
                RaiseValueChanged(CachedValue, value, false);
            }
        }
    }
}
