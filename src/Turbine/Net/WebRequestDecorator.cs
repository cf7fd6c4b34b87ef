/*
 * Base for wrappers around IWebRequest: every member is virtual and forwards to the wrapped
 * request, so a subclass overrides only what it changes, as CachedWebRequest does for the stream
 * and response methods. Header writes made through Headers land on whatever collection the wrapped
 * request returns, which is how conditional headers reach the real request.
 */
using System;
using System.IO;
using System.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Net
{
	public abstract class WebRequestDecorator : IWebRequest
	{
		/// <summary>
		/// Protected so subclasses can call the inner request directly and skip their own
		/// overrides.
		/// </summary>
		protected IWebRequest baseWebRequest;

		public WebRequestDecorator(IWebRequest baseWebRequest)
		{
			Guard.Argument.IsNotNull(baseWebRequest, nameof(baseWebRequest));

			this.baseWebRequest = baseWebRequest;
		}

		#region IWebRequest Members

		public virtual string Accept
		{
			get { return baseWebRequest.Accept; }
			set { baseWebRequest.Accept = value; }
		}

		public virtual long ContentLength
		{
			get { return baseWebRequest.ContentLength; }
			set { baseWebRequest.ContentLength = value; }
		}

		public virtual string ContentType
		{
			get { return baseWebRequest.ContentType; }
			set { baseWebRequest.ContentType = value; }
		}

		public virtual WebHeaderCollection Headers
		{
			get { return baseWebRequest.Headers; }
			set { baseWebRequest.Headers = value; }
		}

		public virtual string Method
		{
			get { return baseWebRequest.Method; }
			set { baseWebRequest.Method = value; }
		}

		/// <summary>
		/// Read-only, since the target of a request is fixed by the wrapped request.
		/// </summary>
		public virtual Uri RequestUri
		{
			get { return baseWebRequest.RequestUri; }
		}

		public virtual TimeSpan Timeout
		{
			get { return baseWebRequest.Timeout; }
			set { baseWebRequest.Timeout = value; }
		}

        public virtual void Dispose()
        {
            // The decorator owns the wrapped request, so disposing the wrapper disposes it too.
            baseWebRequest.Dispose();
        }

		public virtual Stream GetRequestStream()
		{
			return baseWebRequest.GetRequestStream();
		}

		public virtual IPromise<Stream> GetRequestStreamDeferred()
		{
			return baseWebRequest.GetRequestStreamDeferred();
		}

		public virtual IWebResponse GetResponse()
		{
			return baseWebRequest.GetResponse();
		}

		public virtual IPromise<IWebResponse> GetResponseDeferred()
		{
			return baseWebRequest.GetResponseDeferred();
		}
		#endregion
	}
}
