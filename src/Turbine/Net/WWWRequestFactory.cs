/*
 * Feeds the base request factory with WWW-backed requests: each address passed to CreateWebRequest
 * becomes a new WWWRequest, and a null options argument falls back to the shared default options
 * instance.
 */
using System;
using Turbine.Logging;
using UnityEngine;

namespace Turbine.Net
{
    /// <summary>
    /// Creates instances of <see cref="WWWRequest"/> to handle communication over UnityEngine.WWW with a server. 
    /// </summary>
    public class WWWRequestFactory
        : BaseWebRequestFactory
    {
        /* ========================================================================
         * Initial Construction
         * ------------------------------------------------------------------------ */
        #region Initial Construction

        public WWWRequestFactory(WWWRequestFactoryOptions options = null)
            : base(options ?? WWWRequestFactoryOptions.Default, null)
        { }

        #endregion

        /* ========================================================================
         * Options
         * ------------------------------------------------------------------------ */
        #region Options

        public new WWWRequestFactoryOptions Options
        {
            // The constructor always passes the base class a WWWRequestFactoryOptions, so this
            // cast holds as long as base.Options returns the object it was given.
            get { return (WWWRequestFactoryOptions)base.Options; }
        }

        #endregion

        /* ========================================================================
         * Factory Methods
         * ------------------------------------------------------------------------ */
        #region Factory Methods

        /// <inheritdoc />
        protected override IWebRequest CreateWebRequest(Uri address)
        {
            // Each call returns a fresh request that uses GET and has an empty header collection.
            return new WWWRequest(address);
        }

        #endregion
    }
}
