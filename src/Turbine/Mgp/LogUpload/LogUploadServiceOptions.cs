using Turbine.Mgp;
using Turbine.Net;

namespace Turbine.Mgp.LogUpload
{
	/// <summary>Contains the options of the MGP log upload service.</summary>
	public class LogUploadServiceOptions : MgpServiceOptions
	{
		/// <summary>Gets or sets the client version.</summary>
		/// <value>A version.</value>
		public string ClientVersion { get; set; }

		/// <summary>Gets or sets the device hash.</summary>
		/// <value>A device hash.</value>
		public string DeviceHash { get; set; }

		/// <summary>Initializes a new instance of the <see cref="LogUploadServiceOptions"/> type.</summary>
		public LogUploadServiceOptions()
		{
		}
	}
}
