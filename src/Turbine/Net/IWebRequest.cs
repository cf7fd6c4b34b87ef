/*
 * Abstracts web requests and responses behind interfaces, each offering blocking calls alongside
 * promise-returning Deferred variants. A factory creates requests for a Uri and raises
 * WebRequestCreated; optional interfaces add a proxy or a transfer mode.
 */
using System;
using System.IO;
using System.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Net
{
	public interface IWebRequest : IDisposable
	{
		string Accept { get; set; }
		long ContentLength { get; set; }
		string ContentType { get; set; }
		WebHeaderCollection Headers { get; set; }
		string Method { get; set; }
		Uri RequestUri { get; }
		TimeSpan Timeout { get; set; }

		Stream GetRequestStream();
		IPromise<Stream> GetRequestStreamDeferred();

		IWebResponse GetResponse();
		IPromise<IWebResponse> GetResponseDeferred();
	}

	public interface IWebRequestFactory
	{
		IWebRequest Create( Uri address );

		event EventHandler<WebRequestEventArgs> WebRequestCreated;
	}

	public interface IWebRequestWithProxy : IWebRequest
	{
		IWebProxy Proxy { get; set; }
	}

	public interface IWebRequestWithTransferMode : IWebRequest
	{
		WebRequestTransferMode TransferMode { get; set; }
	}

	public interface IWebResponse : IDisposable
	{
		long ContentLength { get; }
		string ContentType { get; }
		WebHeaderCollection Headers { get; }
		Uri ResponseUri { get; }

		Stream GetResponseStream();
		IPromise<Stream> GetResponseStreamDeferred();
	}

	/// <summary>
	/// Transfer modes for requests; Default is the zero value.
	/// </summary>
	public enum WebRequestTransferMode
	{
		Default,

		Stream,

		BufferOnDisk,

		UseMemoryBuffer,

		BackgroundTransfer
	}

	/// <summary>
	/// Flags enum, so options combine bitwise; None is 0 and AllowPathCharacters is 1.
	/// </summary>
	[Flags]
	public enum UrlEncodeOptions
	{
		None = 0,
		AllowPathCharacters = 1
	}
}
