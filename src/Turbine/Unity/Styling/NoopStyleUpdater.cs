using Turbine.Unity;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Provides functionality for setting a default no-op style updater.
    /// </summary>
    public class NoopStyleUpdater : StyleUpdaterBase
    {
        /// <summary>
        /// Gets the default shared instance.
        /// </summary>
        public static readonly IStyleUpdater Default = new NoopStyleUpdater();

        /// <summary>
        /// The constructor is private, so the shared Default instance is the only one.
        /// </summary>
        private NoopStyleUpdater()
        { }

        public override bool IsScheduledForRefresh(GameObject gameObject)
        {
            return false;
        }

        /// <summary>
        /// Refresh requests are ignored, so objects are never restyled through this updater.
        /// </summary>
        public override void Refresh(GameObject gameObject)
        { }

        protected override void OnRefreshRequested()
        { }
    }
}
