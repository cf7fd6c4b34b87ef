/*
 * Plain container pairing an event name and fingerprint with raw bytes.
 */
namespace GameClient
{
	public class EventData 
	{
		public long fingerprint;
		public string name;
		public byte[] data;
	}

}
