/*
 * Parses a path by repeatedly trying its sub-parsers at the current position, and each success
 * yields one segment binding. Every new segment takes the previous one as its source, so the
 * result holds the first segment as root and the last as leaf.
 */
using System.Collections.Generic;

namespace Turbine.Bindings
{
    public class BindingPathParser : IBindingPathParser
    {
        /// <summary>
        /// The property parser is tried before the element parser at each position; the first one
        /// to succeed wins.
        /// </summary>
        public static readonly IBindingPathParser Default = new BindingPathParser(
            PropertyBindingPathParser.Instance,
            ElementBindingPathParser.Instance
        );

        public IList<IBindingPathParser> Parsers { get; }

        public BindingPathParser(IList<IBindingPathParser> parsers)
        {
            Parsers = parsers;
        }

        public BindingPathParser(params IBindingPathParser[] parsers)
        {
            Parsers = parsers;
        }

        public BindingPathParserResult Parse(BindingPathParserContext context)
        {
            Guard.Argument.IsNotNull(context, "context");

            // An empty path is a failure rather than an empty chain.
            if (context.IsEndOfString)
                return BindingPathParserResult.Fail;

            BindingBase binding = null;
            BindingBase rootBinding = null;

            while (!context.IsEndOfString)
            {
                BindingBase currentBinding = null;

                // Parser order matters: the first parser that succeeds at this position supplies
                // the segment, and later parsers are not consulted.
                for (int i = 0; i < Parsers.Count; i++)
                {
                    var parser = Parsers[i];
                    // Each successful sub-parser must advance the context; otherwise the loop
                    // would parse the same position forever.
                    var result = parser.Parse(context);

                    if (result.Success)
                    {
                        currentBinding = result.Binding;
                        break;
                    }
                }

                if (currentBinding == null)
                    return BindingPathParserResult.Fail;

                // The first segment becomes the root, which later receives the external source.
                // Each later segment binds its SourceProperty to the previous segment, so values
                // flow from root to leaf.
                if (binding == null)
                    rootBinding = currentBinding;
                else
                    currentBinding.SetBinding(SingleSourceDataBinding.SourceProperty, binding);

                binding = currentBinding;
            }

            if (!context.IsEndOfString)
                return BindingPathParserResult.Fail;

            return new BindingPathParserResult(rootBinding, binding);
        }
    }
}
