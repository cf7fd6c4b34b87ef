/*
 * Carries a parse outcome: the default value Fail has null bindings and so reports failure. Both
 * constructors reject null, so any constructed result succeeds.
 */
namespace Turbine.Bindings
{
    public struct BindingPathParserResult
    {
        public static readonly BindingPathParserResult Fail;

        public bool Success
        {
            get { return Binding != null; }
        }

        public BindingBase RootBinding { get; }

        public BindingBase Binding { get; }

        /// <summary>
        /// A single-segment result has the same binding as root and leaf.
        /// </summary>
        public BindingPathParserResult(BindingBase binding)
            : this(binding, binding)
        {
        }

        public BindingPathParserResult(BindingBase rootBinding, BindingBase binding)
        {
            Guard.Argument.IsNotNull(rootBinding, "rootBinding");
            Guard.Argument.IsNotNull(binding, "binding");

            RootBinding = rootBinding;
            Binding = binding;
        }
    }
}
