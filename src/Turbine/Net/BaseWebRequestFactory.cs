/*
 * Turns a URI into an IWebRequest. Create first asks each factory in Options.WebRequestHandlers,
 * in list order, and takes the first non-null request. Only when no handler answers does it call
 * the subclass's CreateWebRequest and apply the default accept, content type, method, timeout and
 * headers. The initializers then run on whichever request was produced, and WebRequestCreated
 * subscribers are told about it. A subclass can return null from CreateWebRequest to decline a
 * URI, and Create then returns null as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Turbine.Logging;

namespace Turbine.Net {
    public abstract class BaseWebRequestFactory : DisposableObject, IWebRequestFactory {

        public ILogManager LogManager { get; }
        protected ILogger Logger { get; }
        public BaseWebRequestFactoryOptions Options { get; }

        /// <summary>
        /// The log manager is the one passed in, else the current manager, else the null-logger
        /// instance. The logger is named after GetType(), so each subclass logs under its own type.
        /// </summary>
        public BaseWebRequestFactory(BaseWebRequestFactoryOptions options = null, ILogManager logManager = null) {
            Guard.Argument.IsNotNull(options, nameof(options));
            this.Options = options;
            this.LogManager = logManager ?? Turbine.Logging.LogManager.Current ?? Turbine.Logging.LogManager<NullLogger>.Instance;
            this.Logger = this.LogManager.GetLogger(GetType());
        }

        public virtual IWebRequest Create(Uri address) {
            Logger.Trace("Requesting URI: {0}", address);
            CheckDisposed();
            IWebRequest webRequest = null;
            // A request built by a handler skips the defaults below and goes straight to the
            // initializers and the event.
            foreach(var webRequestHandler in this.Options.WebRequestHandlers) {
                webRequest = webRequestHandler.Create(address);
                if(webRequest != null) {
                    Logger.Trace("Request handled by {0}: {1}", webRequestHandler, address);
                    break;
                }
            }
            if(webRequest == null) {
                webRequest = CreateWebRequest(address);
                // Returning here skips the initializers and the event. A factory used as another
                // factory's handler can therefore decline, and the outer factory moves on to its
                // next handler.
                if(webRequest == null) return null;
                if(this.Options != null) {
                    if(this.Options.DefaultAccept != null)
                        webRequest.Accept = this.Options.DefaultAccept;
                    if(this.Options.DefaultContentType != null)
                        webRequest.ContentType = this.Options.DefaultContentType;
                    // Method is always assigned, and falls back to "GET" when no default is set.
                    webRequest.Method = this.Options.DefaultMethod ?? "GET";
                    if(this.Options.DefaultTimeout != null)
                        webRequest.Timeout = (TimeSpan)this.Options.DefaultTimeout;
                    // The collection's Keys is non-generic, so each key is cast to string before
                    // its value is copied onto the request.
                    if(this.Options.DefaultHeaders != null)
                        foreach(var key in this.Options.DefaultHeaders.Keys.Cast<string>())
                            webRequest.Headers.Add(key, this.Options.DefaultHeaders[key]);
                }
            }
            // Initializers run in list order after the defaults, so they can override any default
            // value.
            if(this.Options.WebRequestInitializers != null)
                foreach(var webRequestInitializer in this.Options.WebRequestInitializers)
                    webRequestInitializer(webRequest);
            OnWebRequestCreated(webRequest);
            return webRequest;
        }

        protected abstract IWebRequest CreateWebRequest(Uri address);

        /// <summary>
        /// Backing delegate behind the explicit add/remove accessors of WebRequestCreated.
        /// </summary>
        private EventHandler<WebRequestEventArgs> webRequestCreated;

        public event EventHandler<WebRequestEventArgs> WebRequestCreated {
            add { webRequestCreated += value; }
            remove { webRequestCreated -= value; }
        }

        protected void OnWebRequestCreated(IWebRequest webRequest) {
            OnWebRequestCreated(new WebRequestEventArgs(webRequest));
        }

        /// <summary>
        /// Subscribers run on the calling thread before Create returns. Subclasses can override
        /// this to act on or replace the notification.
        /// </summary>
        protected virtual void OnWebRequestCreated(WebRequestEventArgs args) {
            if(webRequestCreated != null)
                webRequestCreated(this, args);
        }
    }

    /// <summary>
    /// Starts with an empty DefaultHeaders collection and an empty handler list.
    /// WebRequestInitializers stays null until the first initializer is added.
    /// </summary>
    public abstract class BaseWebRequestFactoryOptions {
        public string DefaultAccept { get; set; }
        public string DefaultContentType { get; set; }
        public System.Net.WebHeaderCollection DefaultHeaders { get; set; }
        public string DefaultMethod { get; set; }
        public TimeSpan? DefaultTimeout { get; set; }
        public IList<Action<IWebRequest>> WebRequestInitializers { get; set; }
        public IList<IWebRequestFactory> WebRequestHandlers { get; set; } = new List<IWebRequestFactory>();

        public BaseWebRequestFactoryOptions() {
            DefaultHeaders = new System.Net.WebHeaderCollection();
        }

        /// <summary>
        /// Creates the initializer list on first use and returns the same options object, so calls
        /// can be chained.
        /// </summary>
        public BaseWebRequestFactoryOptions AddWebRequestInitializer(Action<IWebRequest> webRequestInitializer)
        {
            Guard.Argument.IsNotNull(webRequestInitializer, nameof(webRequestInitializer));
            WebRequestInitializers = WebRequestInitializers ?? new List<Action<IWebRequest>>();
            WebRequestInitializers.Add(webRequestInitializer);
            return this;
        }
    }
    
}
