using System;

namespace Turbine.Net {
    /// <summary>
    /// Filters <see cref="Uri"/>s given to it.
    /// Uri's that don't match the filter will not be handled.
    /// </summary>
    public class FilteredWebRequestFactory : BaseWebRequestFactory {

        public new FilteredWebRequestFactoryOptions Options => (FilteredWebRequestFactoryOptions)base.Options;
        public FilteredWebRequestFactory(FilteredWebRequestFactoryOptions options = null) : base (options) {
        }

        public override IWebRequest Create(Uri address) {
            // A null ShouldProcessFilter throws here; the filter must be set.
            if (!this.Options.ShouldProcessFilter(address)) return null;
            Logger.Trace("Filtering web request: {0}.", address);
            return base.Create(address);
        }

        /// <summary>
        /// Never builds a request itself, so only its registered handlers can answer.
        /// </summary>
        protected override IWebRequest CreateWebRequest(Uri address) {
            // We are just a pass through for a particular url
            return null;
        }
    }

    /// <summary>
    /// Options for <see cref="FilteredWebRequestFactory"/>.
    /// </summary>
    public class FilteredWebRequestFactoryOptions : BaseWebRequestFactoryOptions {
        public FilteredWebRequestFactoryOptions() {
        }

        public Func<Uri, bool> ShouldProcessFilter { get; set; }
    }
}
