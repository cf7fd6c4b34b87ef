/*
 * Defines crafting recipes read from the Recipes worksheet and checked against the item table.
 * Reading runs the base column import first, then pairs the numbered material item and cost
 * columns into Materials. Verify requires the recipe's own DID to be an equipment-bag item, and
 * each material to be a material-bag item with a positive quantity. RecipeTable lists the
 * displayed recipes whose same-DID item uses a given equipment slot.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(
		COL_MATERIAL_ITEM,
		COL_MATERIAL_COST
	)]
	public class Recipe : StaticDataObject
	{
		/// <summary>
		/// These are patterns for numbered columns. For example, "Material 3 Cost" matches the cost
		/// pattern through \d+. Both patterns are also listed in WorksheetExtraHeaders on the
		/// class.
		/// </summary>
		private const string COL_MATERIAL_ITEM = @"{{Material \d+ Item}}";
		private const string COL_MATERIAL_COST = @"{{Material \d+ Cost}}";

		public Recipe()
			: base()
		{

		}

		[JsonProperty]
		[WorksheetField("Display in UI", false)]
		public bool Display { get; private set; }

		[JsonProperty]
		public List<ItemQuantity> Materials { get; private set; }

		[JsonProperty]
		[WorksheetField("Steel Cost", false)]
		public long SteelCost { get; set; }

		[JsonProperty]
		[WorksheetField(null, false)] 
		public long Time { get; set; }

		[JsonProperty]
		[WorksheetField("Required Equipment Level", false)]
		public int RequiredEquipmentLevel { get; set; }

		public override string MainSheet 
		{ 
			get { return "Recipes"; }
		}

		public override void Verify (ErrorCollector ec)
		{
			base.Verify (ec);

			// The recipe's own DID is looked up as an item, so every recipe needs an equipment-bag
			// item with the same ID.
			Item recipeItem = StaticDataProvider.Get<ItemTable>().Get(DID);
			if (recipeItem == null)
			{
                ec.Add(string.Format("[{0}] is not in the items table", DID.Name));
			}
			else if (recipeItem.DefaultBag != ReservedDataID.EquipmentBag)
			{
                ec.Add(string.Format("[{0}] is not in the equipment bag", DID.Name));
			}

			// Materials stays null when the item and cost column counts differ, so it is checked
			// for null before Count is read.
			if (Materials == null || Materials.Count <= 0)
			{
				ec.Add("Recipe has no material requirements");
			}

			// The count is read once and guarded against null. A recipe whose material columns
			// were mismatched skips the loop after reporting that it has no materials.
			for (int i = 0, count = Materials == null ? 0 : Materials.Count; i < count; ++i)
			{
				ItemQuantity material = Materials[i];

				Item itemMaterial = StaticDataProvider.Get<ItemTable>().Get(material.Item);
				if (itemMaterial == null)
				{
                    // Messages number materials from 1 by their position in Materials. Blank
                    // column pairs are skipped while reading, so this number can differ from the
                    // column number.
                    ec.Add(string.Format("Recipe material [{0}] [{1}] is not in the item table", i + 1, material.Item));					
				}
				else if (itemMaterial.DefaultBag != ReservedDataID.MaterialBag)
				{
					ec.Add(string.Format("Recipe material [{0}] [{1}] is not in the material bag.", i + 1, material.Item));
				}

				if (material.Quantity <= 0)
				{
					ec.Add(string.Format("Recipe material [{0}] cost [{1}] must be > 0", i + 1, material.Quantity));
				}

			}
		}

		public override void ReadFromExcelWorksheet (WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet (reader, ec);

			ReadMaterialColumns(reader, ec);
		}

		void ReadMaterialColumns(WorksheetReader reader, ErrorCollector ec)
		{
			// Index i pairs the i-th item column with the i-th cost column, so both collections
			// must come back in the same column order.
			List<string> itemColValues = reader.GetCollection(COL_MATERIAL_ITEM, false);
			List<string> costColValues = reader.GetCollection(COL_MATERIAL_COST, false);
			int count = itemColValues.Count;
			// On a count mismatch Materials is not assigned. Verify then reports the recipe as
			// having no materials.
			if (count != costColValues.Count)
			{
				ec.Add(string.Format("Mismatched Material Items and Costs! {0} Item columns and {1} Cost columns.", itemColValues.Count, costColValues.Count));
				return;
			}

			Materials = new List<ItemQuantity>(itemColValues.Count);

			for (int i = 0; i < count; ++i)
			{
				string itemStr = itemColValues[i];
				string costStr = costColValues[i];
				// If both cells are blank, the pair is skipped. A cost with no item records an
				// error and continues with an empty item name. An item with no cost records an
				// error and then also fails the parse below, so one missing cost yields two
				// messages and a cost of 0.
				if (string.IsNullOrEmpty(itemStr))
				{
					if (string.IsNullOrEmpty(costStr))
					{						
						continue;
					}

					ec.Add(string.Format("Found Cost but no Item while parsing Material {0}", i + 1));
					itemStr = string.Empty;
				}
				else if (string.IsNullOrEmpty(costStr))
				{
					ec.Add(string.Format("Found Item [{0}] but no Cost while parsing Material {1}", itemStr, i + 1));
				}

				long cost = 0;				
				// When TryParse fails, cost is left at 0 and the material is still added, so
				// Verify later reports the zero quantity too.
				if (!long.TryParse(costStr, out cost))
				{
					ec.Add(string.Format("Failed to parse Cost value from [{0}] for Material {1} ({2})", costStr, (i + 1), itemStr));
				}

				DataID itemDid = DataID.GetOrCreate(itemStr);

				ItemQuantity material = new ItemQuantity(itemDid, cost);

				Materials.Add(material);
			}
		}

	}

	[JsonObject(MemberSerialization.OptIn)]
	public class RecipeTable : StaticDataObjectTable<Recipe>
	{
		/// <summary>
		/// Simple helper to get all Recipes for a particular equipment slot
		/// </summary>
		public List<Recipe> GetAllRecipesForEquipmentSlot(DataID slot)
		{
			// Only recipes with Display set are considered. This method assumes each of their DIDs
			// resolves in the item table, which Recipe.Verify checks; a missing item would leave
			// item null.
			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

			List<Recipe> outRecipes = new List<Recipe>();
			foreach (Recipe recipe in Objects.Values)
			{
				if (!recipe.Display)
				{
					continue;
				}

				Item item = itemTable.Get(recipe.DID);

				// insert item as necessary
				if (item.EquipmentSlot.Equals(slot))
				{
					outRecipes.Add(recipe);
				}
			}
			return outRecipes;
		}
	}


}
