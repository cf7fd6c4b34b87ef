using System;

namespace Turbine
{
	/// <summary>
	/// Gives the <see cref="IStringLookup"/> in use. By default strings pass through unchanged; the game may
	/// switch to <see cref="InterningLookup"/> through <see cref="Locator"/> so equal strings share one instance.
	/// </summary>
	public static class StringLookup
	{
		private class PassThroughStringLookup : IStringLookup
		{
			public string GetString(string source)
			{
				return source;
			}
		}

		private class InterningStringLookup : IStringLookup
		{
			public string GetString(string source)
			{
				return source == null ? null : string.Intern(source);
			}
		}

		private static readonly IStringLookup PassThroughLookup = new PassThroughStringLookup();

		public static IStringLookup InterningLookup { get; } = new InterningStringLookup();

		public static Func<IStringLookup> Locator { get; set; } = () => PassThroughLookup;

		public static IStringLookup Current => Locator?.Invoke() ?? PassThroughLookup;
	}
}
