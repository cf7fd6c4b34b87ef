/*
 * An empty sealable options object, sealed by RemoteInterfaceService when constructed.
 */
using Turbine;
using Turbine.ComponentModel;

namespace GameClient
{
	public class RemoteInterfaceServiceOptions : SealableObject
	{
		public RemoteInterfaceServiceOptions()
		{
			
		}
	}
}
