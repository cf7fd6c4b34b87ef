namespace Turbine.DependencyInjection
{
    /// <summary>
    ///     An opaque abstract type that represents the lifetime of an object
    ///     registered with the container.
    /// </summary>
    public abstract class LifetimeManager : DisposableObject
    {
        /// <summary>
        /// Sentinel meaning no value is held; it is distinct from null, so a service whose value is
        /// null can still be told apart from one never built.
        /// </summary>
        public static readonly object Undefined = new object();

        /// <summary>
        ///     Indicates if the service instance has been initialized.
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        ///     Gets the Value object for the service instance.
        /// </summary>
        public abstract object Value { get; set; }

        /// <summary>
        ///     Indicates whether the instance has been initialized or not.
        /// </summary>
        public bool IsInitialized
        {
            get { return this.isInitialized; }
        }

        /// <summary>
        ///     Marks the instance to indicate that it has been initialized.
        /// </summary>
        public void SetInitialized()
        {
            // One-way flag; nothing shown ever resets it.
            this.isInitialized = true;
        }
    }
}
