/*
 * Provides static entry points that forward every call to GameStaticDataProvider.Current with
 * StaticDataVersion.Default. If Current is null, each call throws NullReferenceException.
 */
using System;
using Turbine;
using Turbine.Resources;
using Turbine.IO;
using Turbine.StaticResources;
using Turbine.Logging;
using Turbine.Game;
using Turbine.Threading.Deferrable;

namespace GameShared
{
	public abstract class StaticDataProvider
	{
		/// <summary>
		/// When the table is not yet loaded, this blocks through the obsolete instance Get, then
		/// casts the result to T.
		/// </summary>
		public static T Get<T>() where T : IStaticDataTable
		{
			return (T)Get(typeof(T));
		}

		public static IStaticDataTable Get(Type type)
		{
			return GameStaticDataProvider.Current.Get(type, StaticDataVersion.Default);
		}

		public static bool TryGet(Type type, out IStaticDataTable table)
		{
			return GameStaticDataProvider.Current.TryGet(type, StaticDataVersion.Default, out table);
		}

		public static IPromise<T> GetDeferred<T>() where T : IStaticDataTable
		{
			// The cast happens only after the load settles.
			return GetDeferred(typeof(T)).Then((v) => (T)v);
		}

		public static IPromise<IStaticDataTable> GetDeferred(Type type)
		{
			return GameStaticDataProvider.Current.GetDeferred(type, StaticDataVersion.Default);
		}

		public static void Verify(ErrorCollector ec)
		{
			GameStaticDataProvider.Current.Verify(ec);
		}
	}
}
