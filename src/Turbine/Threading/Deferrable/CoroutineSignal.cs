using System.Collections;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;

namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Provides the basis of a coroutine wait signal.
    /// </summary>
    public abstract class CoroutineSignal {
        /// <summary>
        /// Waits for the signal to be sent.
        /// </summary>
        public abstract IEnumerable Wait();

        /// <summary>
        /// Gets the <see cref="IDeferred"/> that is being resolved by the signal.
        /// </summary>
        public IDeferred Deferred { get; set; }
        
        /// <summary>
        /// Both signal types require a deferred so Wait always has something to resolve.
        /// </summary>
        public CoroutineSignal(IDeferred deferred)
        {
            Guard.Argument.IsNotNull(deferred, "deferred");

            this.Deferred = deferred;
        }

    }

    /// <summary>
    /// Provides a coroutine signal that contains a result.
    /// </summary>
    /// <typeparam name="T">The type of result.</typeparam>
    public abstract class CoroutineSignal<T> {
        /// <summary>
        /// Waits for the signal to be sent.
        /// </summary>
        public abstract IEnumerable Wait();

        /// <summary>
        /// Gets the <see cref="IDeferred&lt;T&gt;"/> that is being resolved by the signal.
        /// </summary>
        public IDeferred<T> Deferred { get; set; }
        
        public CoroutineSignal(IDeferred<T> deferred)
        {
            Guard.Argument.IsNotNull(deferred, "deferred");

            this.Deferred = deferred;
        }

    }

}
