/*
 * Wraps a 16-byte Avro fixed value that can be built from a System.Guid and printed back in Guid
 * form.
 */
using Avro;
using Avro.Specific;

namespace GameClient
{
	public class MD5 : SpecificFixed
	{
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""fixed"",""name"":""MD5"",""namespace"":""GameClient"",""size"":16}");
		private static uint fixedSize = 16u;
		public override Schema Schema
		{
			get
			{
				return MD5._SCHEMA;
			}
		}
		public static uint FixedSize
		{
			get
			{
				return MD5.fixedSize;
			}
		}
		public MD5() : base(MD5.fixedSize)
		{
		}
		public MD5(System.Guid guid) : base(MD5.fixedSize)
		{
			base.Value = guid.ToByteArray();
		}
		public override string ToString()
		{
			// new Guid reverses the byte order of ToByteArray, so a value built from a Guid prints
			// as that same Guid.
			return new System.Guid(base.Value).ToString();
		}
	}
}
