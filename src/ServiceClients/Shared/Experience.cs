/*
 * Experience reward entry with a def id and quantity. Each instance gets the ItemTable from
 * StaticDataProvider when constructed, and SpriteName and Name look up Def in that table on every
 * read.
 */
using GameShared;
using Newtonsoft.Json;

namespace ServiceClients.Shared
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class Experience
	{
        ItemTable itemTable;
	    
		[JsonProperty("def")]
		public long Def { get; set; }

		[JsonProperty("quantity")]
		public long Quantity { get; set; }

	    public string SpriteName
		{
		    get { return itemTable.Get(Def).SpriteName;}
		}

	    public string Name
	    {
            get { return itemTable.Get(Def).Name;}
	    }

        public Experience()
	    {
	        itemTable = StaticDataProvider.Get<ItemTable>();
	    }
	}
}
