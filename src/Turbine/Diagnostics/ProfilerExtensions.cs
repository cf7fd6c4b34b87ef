/*
 * Always returns a disposable, using Disposable.Default when the region or its Capture result is
 * null.
 */
using System;

namespace Turbine.Diagnostics
{
	public static class ProfilerExtensions
	{
		public static IDisposable SafeCapture(this ProfileRegion profileRegion)
		{
			return (profileRegion != null ? profileRegion.Capture() : null) ?? Disposable.Default;
		}
	}
}
