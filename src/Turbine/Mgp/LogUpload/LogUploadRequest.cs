using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Turbine.ComponentModel;
using static Turbine.Guard;
namespace Turbine.Mgp.LogUpload
{
	/// <summary>Contains a client request to the MGP log upload service.</summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LogUploadRequest : SealableObject, ICloneable
	{
		/// <summary>Gets or sets the log messages.</summary>
		/// <value>A list of log messages.</value>
		[JsonProperty("logs")]
		public IList<string> LogMessages
		{
			get { return logMessages; }
			set { SetProperty(ref logMessages, value); }
		}

		/// <summary>Gets or sets the session identifier.</summary>
		/// <value>A session identifier.</value>
		[JsonProperty("session_id")]
		public string SessionId
		{
			get { return sessionId; }
			set { SetProperty(ref sessionId, value); }
		}

		/// <summary>Gets or sets the player identifier.</summary>
		/// <value>A player identifier.</value>
		[JsonProperty("unauthenticated_player_id")]
		public Guid PlayerId
		{
			get { return playerId; }
			set { SetProperty(ref playerId, value); }
		}

		/// <summary>Initializes a new instance of the <see cref="LogUploadRequest"/> type.</summary>
		public LogUploadRequest()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="LogUploadRequest"/> type.</summary>
		/// <param name="copy">The request to copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="copy"/> is <c>null</c>.</exception>
		protected LogUploadRequest(LogUploadRequest copy)
		{
			// Properties are assigned through their setters, so this copy runs through SetProperty
			// just like any other assignment.
			Argument.IsNotNull(copy, nameof(copy));

			// The list is copied so later changes to the source request's list cannot reach the
			// copy; a null list stays null.
			LogMessages = copy.LogMessages?.ToList();
			SessionId = copy.SessionId;
			PlayerId = copy.PlayerId;
		}

		/// <summary>Creates a clone of this object.</summary>
		/// <returns>A clone of this object.</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>Creates a clone of this object.</summary>
		/// <returns>A clone of this object.</returns>
		public virtual LogUploadRequest Clone()
		{
			// Derived request types should override this so that a clone keeps their extra state.
			return new LogUploadRequest(this);
		}

		/// <summary>
		/// Defaults to an empty list and an empty session identifier, so a request that is never
		/// filled in still serializes with empty values rather than nulls.
		/// </summary>
		private IList<string> logMessages = new List<String>();
		private string sessionId = string.Empty;
		private Guid playerId;
	}
}
