/*
 * Settings for one cache cleanup pass, kept in a sealable object so they can be fixed when the
 * pass starts; each setter goes through SetProperty.
 */
using System;
using System.Threading;
using Turbine.ComponentModel;

namespace Turbine.Resources.ResourceProviders.Caching
{
	public class CacheCleanupOptions
		: SealableObject
	{
		CancellationToken cancellationToken = CancellationToken.None;
		/// <summary>
		/// Null means no file that parses as a resource is removed.
		/// </summary>
		Func<IResourceMetadata, bool> shouldRemoveResource;
		/// <summary>
		/// Pause after each deleted file, 10 ms unless set.
		/// </summary>
		TimeSpan throttle = TimeSpan.FromMilliseconds(10);
		/// <summary>
		/// Files whose path does not parse as a resource are deleted unless this is set to false.
		/// </summary>
		bool removeUnknownFiles = true;

		public CancellationToken CancellationToken
		{
			get { return this.cancellationToken; }
			set { this.SetProperty(ref cancellationToken, value); }
		}

		public Func<IResourceMetadata, bool> ShouldRemoveResource
		{
			get { return this.shouldRemoveResource; }
			set { this.SetProperty(ref shouldRemoveResource, value); }
		}

		public TimeSpan Throttle
		{
			get { return this.throttle; }
			set { this.SetProperty(ref throttle, value); }
		}

		public bool RemoveUnknownFiles
		{
			get { return this.removeUnknownFiles; }
			set { this.SetProperty(ref removeUnknownFiles, value); }
		}
	}
}
