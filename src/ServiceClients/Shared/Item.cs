/*
 * Item reward entry with def, level and quantity. It gets the ItemTable when constructed and
 * resolves SpriteName and Name from it by Def on each read.
 */
using GameShared;
using Newtonsoft.Json;

namespace ServiceClients.Shared
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class Item
	{
        ItemTable itemTable;

		[JsonProperty("def")]
		public long Def { get; set; }

		[JsonProperty("level")]
		public int Level { get; set; }

		[JsonProperty("quantity")]
		public long Quantity { get; set; }

	    public string SpriteName
	    {
            get{return itemTable.Get(Def).SpriteName;}
	    }

	    public string Name
        {
            get{return itemTable.Get(Def).Name;}
	    }
        
	    public Item()
	    {
            itemTable = StaticDataProvider.Get<ItemTable>();
	    }

		/// <summary>
		/// Copies the three serialized fields and fetches the table again from StaticDataProvider
		/// instead of reusing the other instance's reference.
		/// </summary>
		public Item(Item other)
		{
			this.Def = other.Def;
			this.Level = other.Level;
			this.Quantity = other.Quantity;
            itemTable = StaticDataProvider.Get<ItemTable>();
		}
	}
}
