using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Turbine.Testing.Exceptions;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Turbine.Testing
{
    /// <summary>
    /// The project's test harness mapped onto xunit: a [Fact] runs as an xunit fact, and a test that
    /// reports a feature as not supported (the harness's "Not Supported" outcome) is reported skipped with the reason.
    /// </summary>
    [XunitTestCaseDiscoverer("Turbine.Testing.FactDiscoverer", "Game.Tests")]
    public class FactAttribute : Xunit.FactAttribute
    {
    }

    public class Assert : Xunit.Assert
    {
        /// <summary>
        /// Returns the object as T, or ends the test as not supported when it doesn't implement T.
        /// </summary>
        public static T IsSupported<T>(object @object) where T : class
        {
            var supported = @object as T;
            if (supported == null)
                throw new FeatureNotSupportedException(string.Format("{0} is not supported by {1}.", typeof(T).Name, @object == null ? "null" : @object.GetType().FullName));
            return supported;
        }
    }

    public class FactDiscoverer : IXunitTestCaseDiscoverer
    {
        private readonly IMessageSink diagnosticMessageSink;

        public FactDiscoverer(IMessageSink diagnosticMessageSink)
        {
            this.diagnosticMessageSink = diagnosticMessageSink;
        }

        public IEnumerable<IXunitTestCase> Discover(ITestFrameworkDiscoveryOptions discoveryOptions, ITestMethod testMethod, IAttributeInfo factAttribute)
        {
            yield return new FactTestCase(diagnosticMessageSink, discoveryOptions.MethodDisplayOrDefault(), discoveryOptions.MethodDisplayOptionsOrDefault(), testMethod);
        }
    }

    public class FactTestCase : XunitTestCase
    {
        [Obsolete("Called by the de-serializer; should only be called by deriving classes for de-serialization purposes")]
        public FactTestCase() { }

        public FactTestCase(IMessageSink diagnosticMessageSink, TestMethodDisplay defaultMethodDisplay, TestMethodDisplayOptions defaultMethodDisplayOptions, ITestMethod testMethod)
            : base(diagnosticMessageSink, defaultMethodDisplay, defaultMethodDisplayOptions, testMethod) { }

        public override async Task<RunSummary> RunAsync(IMessageSink diagnosticMessageSink, IMessageBus messageBus, object[] constructorArguments, ExceptionAggregator aggregator, CancellationTokenSource cancellationTokenSource)
        {
            var notSupportedBus = new NotSupportedMessageBus(messageBus);
            var summary = await base.RunAsync(diagnosticMessageSink, notSupportedBus, constructorArguments, aggregator, cancellationTokenSource);
            summary.Failed -= notSupportedBus.NotSupported;
            summary.Skipped += notSupportedBus.NotSupported;
            return summary;
        }

        /// <summary>
        /// Turns the failure of a test that threw FeatureNotSupportedException into a skip carrying its message.
        /// </summary>
        private class NotSupportedMessageBus : IMessageBus
        {
            private readonly IMessageBus inner;
            public int NotSupported { get; private set; }

            public NotSupportedMessageBus(IMessageBus inner) { this.inner = inner; }

            public bool QueueMessage(IMessageSinkMessage message)
            {
                var failed = message as ITestFailed;
                if (failed != null && failed.ExceptionTypes.FirstOrDefault() == typeof(FeatureNotSupportedException).FullName)
                {
                    NotSupported++;
                    return inner.QueueMessage(new TestSkipped(failed.Test, "Not Supported: " + failed.Messages.FirstOrDefault()));
                }
                return inner.QueueMessage(message);
            }

            public void Dispose() { }
        }
    }
}

namespace Turbine.Testing.Exceptions
{
    /// <summary>
    /// Thrown by Assert.IsSupported when the object under test lacks the feature; the harness reports it as "Not Supported".
    /// </summary>
    public class FeatureNotSupportedException : Exception
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
