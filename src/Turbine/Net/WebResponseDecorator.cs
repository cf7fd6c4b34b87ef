using System;
using System.IO;
using System.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Net
{
	/// <summary>
	/// Forwards every member to the wrapped response so subclasses override only what they change.
	/// </summary>
	public abstract class WebResponseDecorator : IWebResponse
	{
		/// <summary>
		/// Subclasses may call this to reach the response without their own overrides.
		/// </summary>
		protected IWebResponse baseWebResponse;

		public WebResponseDecorator(IWebResponse baseWebResponse)
		{
			Guard.Argument.IsNotNull(baseWebResponse, nameof(baseWebResponse));

			this.baseWebResponse = baseWebResponse;
		}

		#region IWebResponse Members

		public virtual long ContentLength
		{
			get { return baseWebResponse.ContentLength; }
		}

		public virtual string ContentType
		{
			get { return baseWebResponse.ContentType; }
		}

		public virtual WebHeaderCollection Headers
		{
			get { return baseWebResponse.Headers; }
		}

		public virtual Uri ResponseUri
		{
			get { return baseWebResponse.ResponseUri; }
		}

		/// <summary>
		/// Disposing the decorator also disposes the wrapped response.
		/// </summary>
		public virtual void Dispose()
		{
			baseWebResponse.Dispose();
		}

		public virtual Stream GetResponseStream()
		{
			return baseWebResponse.GetResponseStream();
		}

		public virtual IPromise<Stream> GetResponseStreamDeferred()
		{
			return baseWebResponse.GetResponseStreamDeferred();
		}

		#endregion
	}
}
