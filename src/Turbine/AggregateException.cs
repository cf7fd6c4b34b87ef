/*
 * Bundles several exceptions into one, holding them in a read-only list exposed as
 * InnerExceptions. When a list is supplied, its first element also becomes the base Exception's
 * inner exception. The parameterless and message-only constructors start with an empty list.
 * Flatten walks nested instances into a single-level copy, GetBaseException follows single-child
 * chains to the deepest cause, and Handle rethrows whatever a predicate declines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Turbine
{
    [System.Diagnostics.DebuggerDisplay("Count = {InnerExceptionCount}")]
    public partial class AggregateException : Exception
    {
        private const string DefaultMessage = "Aggregation exception.";


        private ReadOnlyCollection<Exception> innerExceptions;


        /// <summary>
        /// Feeds the DebuggerDisplay attribute on the class, so the debugger shows the number of
        /// inner exceptions.
        /// </summary>
        private int InnerExceptionCount { get { return this.InnerExceptions.Count; } }

        public ReadOnlyCollection<Exception> InnerExceptions { get { return this.innerExceptions; } }


        public AggregateException()
        : base(DefaultMessage)
        {
            this.innerExceptions = new ReadOnlyCollection<Exception>(new Exception[] { });
        }

        public AggregateException(IEnumerable<Exception> innerExceptions)
        : this(DefaultMessage, innerExceptions)
        {
        }

        public AggregateException(string message)
        : base(message)
        {
            this.innerExceptions = new ReadOnlyCollection<Exception>(new Exception[] { });
        }

        public AggregateException(params Exception[] innerExceptions)
        : this(DefaultMessage, innerExceptions)
        {
        }

        /// <summary>
        /// The base inner exception gets its own null and empty checks because the base call runs
        /// before the Guard check in the body; an empty list gives null.
        /// </summary>
        private AggregateException(string message, IList<Exception> innerExceptions)
        : base(message, innerExceptions != null && innerExceptions.Count > 0 ? innerExceptions[0] : null)
        {
            Turbine.Guard.Argument.IsNotNull(innerExceptions, "innerExceptions");

            this.innerExceptions = new ReadOnlyCollection<Exception>(innerExceptions);
        }

        /// <summary>
        /// The cast to IList selects the private constructor; without it the call would bind back
        /// to this same overload.
        /// </summary>
        public AggregateException(string message, params Exception[] innerExceptions)
        : this(message, (IList<Exception>)innerExceptions)
        {
        }

        public AggregateException(string message, Exception innerException)
        : this(message, new[] { innerException })
        {
        }


        public AggregateException Flatten()
        {
            var innerExceptions = new List<Exception>();
            var queue           = new List<AggregateException>();
            
            queue.Add(this);
            
            // The queue grows while it is read, so the loop indexes by position; nested aggregates
            // are expanded in the order found, e.g. A[x, B[y]] flattens to [x, y].
            for (var index = 0; index < queue.Count; ++index)
            {
                var aggregateException   = queue[index];
                var localInnerExceptions = aggregateException.InnerExceptions;

                // Null entries are dropped from the result.
                foreach (var localInnerException in localInnerExceptions.Where((e) => e != null))
                {
                    var innerAggregateException = localInnerException as AggregateException;

                    if (innerAggregateException != null)
                    {
                        queue.Add(innerAggregateException);
                    }
                    else
                    {
                        innerExceptions.Add(localInnerException);
                    }
                }
            }

            return new AggregateException(this.Message, innerExceptions);
        }

        public override Exception GetBaseException()
        {
            var exception = this;

            // Follows single-child chains: A[B[e]] returns e, while A[B[x, y]] stops and returns
            // B.
            while (exception.InnerExceptions.Count == 1)
            {
                var innerException = exception.InnerExceptions[0];

                exception = innerException as AggregateException;

                if (exception == null)
                {
                    return innerException;
                }
            }

            return exception;
        }

        public void Handle(Func<Exception, bool> predicate)
        {
            Turbine.Guard.Argument.IsNotNull(predicate, "predicate");

            // Created only when the predicate rejects something, so if all are handled nothing is
            // thrown.
            List<Exception> unhandledInnerExceptions = null;

            foreach (var exception in this.innerExceptions)
            {
                if (!predicate(exception))
                {
                    if (unhandledInnerExceptions == null)
                    {
                        unhandledInnerExceptions = new List<Exception>();
                    }

                    unhandledInnerExceptions.Add(exception);
                }
            }

            if (unhandledInnerExceptions != null)
            {
                // The rethrown exception holds just the rejected ones, in their original order,
                // under this message.
                throw new AggregateException(this.Message, (IList<Exception>)unhandledInnerExceptions);
            }
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            builder.Append(base.ToString());

            foreach (var exception in this.innerExceptions)
            {
                builder.AppendLine();
                builder.Append(exception);
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
