namespace Turbine.Net.Android
{
	/// <summary>
	/// The web request factory the game uses on Android: the HTTP web request factory with the
	/// Android options.
	/// </summary>
	public class AndroidWebRequestFactory : WebRequestFactory
	{
		public new AndroidWebRequestFactoryOptions Options
		{
			get { return (AndroidWebRequestFactoryOptions)base.Options; }
		}

		public AndroidWebRequestFactory(AndroidWebRequestFactoryOptions options = null)
			: base(options ?? new AndroidWebRequestFactoryOptions())
		{
		}
	}
}
