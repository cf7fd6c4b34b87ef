namespace Turbine.Net.Android
{
	/// <summary>
	/// Options of the web request factory the game uses on Android.
	/// </summary>
	public class AndroidWebRequestFactoryOptions : WebRequestFactoryOptions
	{
		/// <summary>
		/// Size in bytes of the buffer a response is read through.
		/// </summary>
		public int NativeResponseBufferLength
		{
			get { return ResponseStreamBufferSize; }
			set { ResponseStreamBufferSize = value; }
		}
	}
}
