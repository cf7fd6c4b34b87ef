using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class TechCategoryTable : StaticDataObjectTable<TechCategory>
	{
		/// <summary>
		/// Get all the categories that will show up on the research panel grid, sorted by UI Sort Order
		/// </summary>
		public List<TechCategory> CategoriesInOrder
		{
			get
			{
				// Built once on first read and never rebuilt, so categories added to Objects
				// afterwards do not appear. An empty table caches an empty list.
				if (categoriesInOrder == null)
				{
					categoriesInOrder = Objects.Values.Where(x => x.DisplayInGrid).OrderBy(x => x.UISortOrder).ToList();
				}

				return categoriesInOrder;
			}
		}
		private List<TechCategory> categoriesInOrder = null;
	}
}
