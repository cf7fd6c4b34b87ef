using System;
using System.Linq;
using Turbine.Logging;

namespace Turbine.Bindings.Diagnostics
{
    /// <summary>
    /// A simple implementation of IBindingDebugger using a logger to log any debug calls.
    /// It can be either used for a single binding or for the whole BindingSystem.
    /// </summary>
    public class LoggingBindingDebugger : IBindingDebugger
    {
        /// <summary>
        /// Gets the target logger.
        /// </summary>
        public Turbine.Logging.ILogger Logger { get; }

        /// <summary>
        /// Gets or sets the formatter used to format binding values.
        /// </summary>
        public Func<object, object> ValueFormatter { get; set; }

        /// <summary>
        /// Gets or sets the BindingDebugFlags that are used by default.
        /// Only used when BindingBase.DebugFlags is set to Default.
        /// </summary>
        public BindingDebugFlags DefaultFlags { get; set; }

        /// <summary>
        /// Gets or sets the flags that are forced on, regardless of the DefaultFlags or ForcedOffFlags value.
        /// </summary>
        public BindingDebugFlags ForcedOnFlags { get; set; }

        /// <summary>
        /// Gets or sets the flags that are forced off, regardless of the DefaultFlags or ForcedOnFlags value.
        /// </summary>
        public BindingDebugFlags ForcedOffFlags { get; set; }


        /// <summary>
        /// Initializes a new instance of the LoggingBindingDebugger class.
        /// </summary>
        /// <param name="logger">The target logger.</param>
        /// <param name="valueFormatter">An optional formatter for the value. If null, the DefaultValueFormatter is used.</param>
        public LoggingBindingDebugger(ILogger logger, Func<object, object> valueFormatter = null)
        {
            // A null logger is rejected here so that every later Logger call can go ahead without
            // its own null check.
            Guard.Argument.IsNotNull(logger, "logger");

            this.Logger = logger;
            // When no formatter is given, the identity formatter is used, so values reach the
            // logger unchanged.
            this.ValueFormatter = valueFormatter ?? DefaultValueFormatter;
        }


        /// <summary>
        /// The default value formatter.
        /// </summary>
        /// <param name="o">The value to format.</param>
        /// <returns>The formatted value.</returns>
        public static object DefaultValueFormatter(object o)
        {
            return o;
        }


        /// <summary>
        /// Gets the specified debug flags for the specified binding.
        /// </summary>
        /// <param name="binding">The target binding.</param>
        /// <returns>The debug flags.</returns>
        public virtual BindingDebugFlags GetDebugFlags(BindingBase binding)
        {
            // The order is fixed: first pick the binding's own flags or DefaultFlags, then OR in
            // ForcedOnFlags, then clear ForcedOffFlags. A flag that is both forced on and forced
            // off ends up off. For example, Default binding, DefaultFlags=1, ForcedOn=8,
            // ForcedOff=1 gives (1|8)&~1 = 8.
            return ((binding.DebugFlags == BindingDebugFlags.Default ? this.DefaultFlags : binding.DebugFlags) | this.ForcedOnFlags) & ~this.ForcedOffFlags;
        }


        /// <summary>
        /// Gets the name of the specified binding.
        /// </summary>
        /// <param name="binding">The target binding.</param>
        /// <returns>The name.</returns>
        private string GetBindingName(BindingBase binding)
        {
            // The log calls pass the binding straight through, so a null binding must produce a
            // null name instead of throwing.
            if (binding is null)
                return null;

            // The binding's type name is split into words and put in sentence case so that it
            // reads as the subject of the log message.
            return binding.GetType().Name.SeperateWords(" ").ToSentenceCase();
        }

        /// <summary>
        /// Gets the name of the specified target.
        /// </summary>
        /// <param name="bindingTarget">The target.</param>
        /// <returns>The name.</returns>
        private string GetBindingTargetName(IBindingTarget bindingTarget)
        {
            if (bindingTarget is null)
                return null;

            // The "BindingTarget" suffix is removed before splitting into lower-case words, so the
            // target name reads as plain words inside the message.
            return bindingTarget.GetType().Name.Replace("BindingTarget", "").SeperateWords(" ").ToLower();
        }


        /// <summary>
        /// Called when an exception occured while trying to set the value to a target.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="bindingTarget">The binding target.</param>
        /// <param name="value">The value.</param>
        /// <param name="isFallback">Is fallback target?</param>
        /// <param name="exception">The exception.</param>
        public void OnSetTargetException(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception)
        {
            var flags = this.GetDebugFlags(binding);

            // The test requires every bit of the flag to be set, and Default (all bits) passes it.
            // Because GetDebugFlags swaps Default out, Default only reaches this check when it
            // comes from DefaultFlags or ForcedOnFlags.
            if ((flags & BindingDebugFlags.TraceSetTargetExceptions) == BindingDebugFlags.TraceSetTargetExceptions)
            {
                // The two messages differ only in the word "fallback". Here the value is logged
                // raw, without going through ValueFormatter.
                if (isFallback)
                    this.Logger.Error("{0} failed to set {1} target \"{2}\" to fallback \"{3}\": {4}", this.GetBindingName(binding), this.GetBindingTargetName(bindingTarget), bindingTarget, value, exception);
                else
                    this.Logger.Error("{0} failed to set {1} target \"{2}\" to \"{3}\": {4}", this.GetBindingName(binding), this.GetBindingTargetName(bindingTarget), bindingTarget, value, exception);
            }
        }

        /// <summary>
        /// Called when an exception occured while trying to set the value.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="value">The value.</param>
        /// <param name="exception">The exception.</param>
        public void OnSetValueException(BindingBase binding, object value, Exception exception)
        {
            var flags = this.GetDebugFlags(binding);

            if ((flags & BindingDebugFlags.TraceSetValueExceptions) == BindingDebugFlags.TraceSetValueExceptions)
            {
                // This message is logged at error level, while value and source changes are logged
                // at trace level.
                this.Logger.Error("{0} failed to set value to \"{1}\": {2}",
                    this.GetBindingName(binding), this.ValueFormatter(value), exception);
            }
        }

        /// <summary>
        /// Called when the source changed.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="oldSource">The old source.</param>
        /// <param name="newSource">The new source.</param>
        public void OnSourceChanged(BindingBase binding, object oldSource, object newSource)
        {
            var flags = this.GetDebugFlags(binding);

            if ((flags & BindingDebugFlags.TraceSourceChanges) == BindingDebugFlags.TraceSourceChanges)
            {
                this.Logger.Trace("{0} source changed from \"{1}\" to \"{2}\".",
                    this.GetBindingName(binding), this.ValueFormatter(oldSource), this.ValueFormatter(newSource));
            }
        }

        /// <summary>
        /// Called when the value changed.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public void OnValueChanged(BindingBase binding, object oldValue, object newValue)
        {
            var flags = this.GetDebugFlags(binding);

            if ((flags & BindingDebugFlags.TraceValueChanges) == BindingDebugFlags.TraceValueChanges)
            {
                this.Logger.Trace("{0} value changed from \"{1}\" to \"{2}\".",
                    this.GetBindingName(binding), this.ValueFormatter(oldValue), this.ValueFormatter(newValue));
            }
        }

        /// <summary>
        /// Called when an exception occured while trying to get the value.
        /// </summary>
        /// <param name="binding">Source binding.</param>
        /// <param name="exception">The exception.</param>
        public void OnValueException(BindingBase binding, Exception exception)
        {
            var flags = this.GetDebugFlags(binding);

            if ((flags & BindingDebugFlags.TraceValueExceptions) == BindingDebugFlags.TraceValueExceptions)
            {
                this.Logger.Error("{0} failed to get value: {1}",
                    this.GetBindingName(binding), exception);
            }
        }
    }
}
