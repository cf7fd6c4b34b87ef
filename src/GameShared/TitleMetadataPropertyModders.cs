/*
 * Reads numbered pairs of property and value columns for title buffs and owner buffs from one
 * worksheet row into a single list of property modifiers. Each modifier is tied to a progression
 * ID built from the object's name and the property. Verify then flags zero values and unknown
 * properties, and an object with no modifiers is excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders("{{Title Buff Property\\d+}}", "{{Title Buff Value\\d+}}", "{{Owner Buff\\d+}}", "{{Owner Buff Value\\d+}}")]
	public class TitlePropertyModder : StaticDataObject
	{
		private const string TITLE_BUFF_PROPERTIES	= @"{{Title Buff Property\d+}}";
		private const string TITLE_BUFF_VALUES		= @"{{Title Buff Value\d+}}";
		private const string OWNER_BUFF_PROPERTIES	= @"{{Owner Buff\d+}}";
		private const string OWNER_BUFF_VALUES		= @"{{Owner Buff Value\d+}}";
		
		public TitlePropertyModder()
		{
			PropMods = new List<PropertyModderEntry>();
		}

		[JsonProperty]
		public List<PropertyModderEntry> PropMods { get; set; }

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			var propertyTable = StaticDataProvider.Get<PropertyTable>();
			
			//Make sure all the numbers are valid.
			for(int i = 0; i < PropMods.Count; ++i)
			{
				var pme = PropMods[i];
				if (pme.Value == 0)
				{
					ec.Add(string.Format("Zero buff [{0}] detected for [{1}]", pme.Value, pme.Property.Name));
				}
				
				var prop = propertyTable.Get(pme.Property);
				if (prop == null)
				{
					// The 1-based position counts across both groups, because title entries come
					// first and owner entries follow in the same list.
					ec.Add(string.Format("Invalid property {0}: {1}", i + 1, pme.Property.Name));
				}
			}
		}

		/// <summary>
		/// An object whose row produced no modifiers is excluded before the base rule is consulted.
		/// </summary>
		public override bool Exclude()
		{
			if (PropMods.Count == 0)
			{
				return true;
			}
			return base.Exclude();
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			AddPropMods(reader, TITLE_BUFF_PROPERTIES, TITLE_BUFF_VALUES, ec);
			AddPropMods(reader, OWNER_BUFF_PROPERTIES, OWNER_BUFF_VALUES, ec);
		}

		private void AddPropMods(WorksheetReader reader, string propHeaders, string valueHeaders, ErrorCollector ec)
		{
			var rawProps = reader.GetCollection(propHeaders, false);
			var rawVals = reader.GetCollection(valueHeaders, false);
			var numEntries = rawProps.Count;
			
			// When the two collections differ in length, the whole group is reported once and none
			// of its pairs is added.
			if (rawVals.Count != numEntries)
			{
				ec.Add(string.Format("Mismatched PropMod Values and PropMod Properties! {0} values and {1} properties.", rawVals.Count, rawProps.Count));
			}
			else
			{
				for(int i = 0; i < numEntries; ++i)
				{
					var rawProp = rawProps[i];

					// A pair with both cells empty is skipped silently. A missing half is reported
					// with the numbered header: for example, "{{Title Buff Property\d+}}" at index
					// 2 becomes "{{Title Buff Property3}}".
					if (string.IsNullOrEmpty(rawProp))
					{
						if (!string.IsNullOrEmpty(rawVals[i]))
						{
							var header = propHeaders.Replace(@"\d+", string.Format("{0}",i+1));
							ec.Add(string.Format("not found property to match value [{0}] for {1}", rawVals[i], header));
						}
						continue;
					}
					if (string.IsNullOrEmpty(rawVals[i]))
					{
						var header = valueHeaders.Replace(@"\d+", string.Format("{0}",i+1));
						ec.Add(string.Format("not found value to match property {0} for {1}", rawProp, header));
						continue;
					}
					
					double value;
					// Parsing uses the invariant culture and allows thousands separators and
					// exponents, so "1,250.5" reads as 1250.5.
					if (!double.TryParse(rawVals[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
					{
						var match = valueHeaders.Replace(@"\d+", string.Format("{0}",i+1));
						ec.Add(string.Format("Invalid buff value [{0}] for property [{1}] for {2}", rawVals[i], rawProp, match));
						continue;
					}
					
					var pme = new PropertyModderEntry(DataID.GetOrCreate(rawProp), value);
					// With object name "Duke" and property "Attack", the progression ID is
					// "DukeAttackProgression", the same pattern TitleProgressionTable builds from
					// the row name.
					var progressionName = this.DID.Name + rawProp + "Progression";
					pme.Progression = DataID.GetOrCreate(progressionName);
					PropMods.Add(pme);
				}
			}
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	[ExcludeFromDataIDRemovalValidation]
	public class TitlePropertyModderTable : StaticDataObjectTable<TitlePropertyModder>
	{
	}
}
