using System.IO;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
	/// <summary>
	/// A resource info that can be streamed (such as a file).
	/// </summary>
	public interface IStreamableResourceInfo : IResourceInfo
	{
		/// <summary>
		/// Gets whether the resource can be stream using <see cref="GetStreamDeferred()"/>.
		/// </summary>
		bool CanStream { get; }

		/// <summary>
		/// Creates a deferred operation for opening a stream that provides the data for this resource.
		/// </summary>
		/// <returns>A deferred operation that provides a stream for this resource.</returns>
		IPromise<Stream> GetStreamDeferred();
	}
}
