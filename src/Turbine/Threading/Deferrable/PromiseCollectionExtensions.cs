using System.Collections.Generic;
using System.Linq;

namespace Turbine.Threading.Deferrable
{
	/// <summary>
	/// A set of promises to wait for together.
	/// </summary>
	public class PromiseCollection<T>
	{
		private readonly IList<IPromise<T>> promises;

		public PromiseCollection(IEnumerable<IPromise<T>> promises)
		{
			Guard.Argument.IsNotNull(promises, nameof(promises));
			this.promises = promises.ToList();
		}

		/// <summary>
		/// Succeeds with every result, in the order of the promises, once all succeed; fails when one fails.
		/// </summary>
		public IPromise<IList<T>> WhenAll()
		{
			return Deferred.WhenAll(promises);
		}
	}

	public static class PromiseCollectionExtensions
	{
		public static PromiseCollection<T> Deferred<T>(this IEnumerable<IPromise<T>> promises)
		{
			return new PromiseCollection<T>(promises);
		}
	}
}
