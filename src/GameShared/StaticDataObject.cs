/*
 * Defines the base for records keyed by a DataID and a generic table that stores them by the
 * DataID's numeric ID. The table fills in one of two ways. From worksheets, ImportWorksheets reads
 * rows through ReadObjects into AddObject and then calls PostProc. From JSON, as an
 * IMultiFileStaticDataTable, later files arrive as whole tables that ProcessLoadedRecords merges.
 * The table can also list asset names per asset bundle, taken from properties marked with
 * AssetBundleAttribute and from objects that supply extra entries.
 */
using System;
using System.Collections.Generic;

using JsonObjectAttribute = Newtonsoft.Json.JsonObjectAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace GameShared
{
	/// <summary>
	/// With opt-in serialization only members marked JsonProperty round-trip, so subclasses must
	/// mark their own fields as well.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class StaticDataObject : IStaticDataObject
	{
		[JsonProperty] 
        public DataID DID;

		/// <summary>
		/// Name of excel worksheet we're associated with. Used in reading.
		/// </summary>
		public virtual string MainSheet { get { return "Main"; } }

		/// <summary>
		/// ReadObjects sets DID before calling this method, so overrides can already use it.
		/// </summary>
		public virtual void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			WorksheetUtils.Populate(reader, this);
		}

		public virtual void Verify(ErrorCollector ec)
		{
		}

		/// <summary>
		/// Conditionally do not add an instance of this type to a StaticObjectTable based on the state of the data
		/// </summary>
		public virtual bool Exclude()
		{
			return false;
		}
	}

	/// <summary>
	/// Table of static objects keyed by their DID, imported from excel worksheets. Instantiated via
	/// JSON
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class StaticDataObjectTable<T> : IWorksheetImporter, IMultiFileStaticDataTable where T : StaticDataObject, new()
	{
		/// <summary>
		/// Keyed by DID.ID. It is marked JsonProperty, so this dictionary is what each JSON file
		/// populates and what each later file contributes.
		/// </summary>
		[JsonProperty]
		protected Dictionary<long, T> Objects { get; set; }

		public IEnumerable<T> Values
		{
			get { return Objects.Values; }
		}

		public StaticDataObjectTable()
		{
			Objects = new Dictionary<long, T>();
		}

		/// <summary>
		/// Returns null for an unknown ID, since T is a class.
		/// </summary>
		public T Get(long dataID)
		{
			T value = default(T);
			Objects.TryGetValue(dataID, out value);
			return value;
		}

		/// <summary>
		/// Builds a new list each call, mapping each stored key back to a DataID through
		/// DataIDService.Current.
		/// </summary>
		public IEnumerable<DataID> GetIDs()
		{
			var result = new List<DataID>(Objects.Count);
			foreach (var id in Objects.Keys)
				result.Add(DataIDService.Current.GetDataIDByID(id));

			return result;
		}

		public bool TryGet(DataID id, out T result)
		{
			return Objects.TryGetValue(id.ID, out result);
		}
        
		public bool Contains(long dataID)
		{
            return Objects.ContainsKey(dataID);
		}

		/// <summary>
		/// Each object reports into its own child collector named after its DID.
		/// </summary>
		public virtual void Verify(ErrorCollector ec)
		{
			foreach (var value in Objects)
			{
				StaticDataObject obj = value.Value;
				obj.Verify(ec.Call(String.Format("Verify {0}", obj.DID.Name)));
			}
		}

		/// <summary>
		/// PostProc runs only once, after every row has been read.
		/// </summary>
		public virtual void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
		{
			var reader = WorksheetReader.Create<T>(i_worksheets);
			ReadObjects<T>(reader, ec, AddObject);
			PostProc(ec);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate ID; ReadObjects records that as an error and
		/// continues with the next row.
		/// </summary>
		void AddObject(T staticObject)
		{
			Objects.Add(staticObject.DID.ID, staticObject);
		}

		/// <summary>
		/// For each row it creates a DataID from the row name and a fresh object with that DID. It
		/// reads the row into a per-row collector, then adds the object unless Exclude returns
		/// true. Add failures are collected as errors. Any other exception stops the sheet and is
		/// rethrown with the sheet name and the current row.
		/// </summary>
		protected void ReadObjects<ObjType>(WorksheetReader reader, ErrorCollector ec, Action<ObjType> AddObjectAction) where ObjType : StaticDataObject, new()
		{
			try
			{
				while (reader.Advance())
				{
					DataID did = DataID.GetOrCreate(reader.GetCurrentRowName());

					var staticObject = new ObjType();
					staticObject.DID = did;
					staticObject.ReadFromExcelWorksheet(reader, ec.Call(String.Format("Read {0}", did.Name)));
					if (staticObject.Exclude())
						continue;

					try
					{
						AddObjectAction(staticObject);
					}
					catch (Exception e)
					{
						ec.Add(String.Format("Error adding {0}: {1}", did.Name, e.Message));
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(String.Format("Sheet {0}, Row {1}\n{2}", reader.SheetName, reader.GetCurrentRowName(), e.ToString()));
			}
		}

		/// <summary>
		/// Each record must be a StaticDataObjectTable&lt;T&gt;, or the cast throws. An ID that is
		/// already present, from the first file or an earlier record, throws with that object's DID
		/// name and aborts the merge.
		/// </summary>
		public void ProcessLoadedRecords(IEnumerable<object> records)
		{
			foreach (object obj in records)
			{
				foreach (var keyPair in ((StaticDataObjectTable<T>)obj).Objects)
				{
					try
					{
						Objects.Add(keyPair.Key, keyPair.Value);
					}
					catch (Exception e)
					{
						throw new Exception(String.Format("Unable to add [{0}: {1}]", keyPair.Value.DID.Name, e.Message));
					}
				}
			}
		}

		public virtual void PostProc(ErrorCollector ec)
		{
		}

		/// <summary>
		/// For each object, every AssetBundle-marked property adds its value to that attribute's
		/// bundle. A null value is skipped, a string is used as-is, a DataID contributes its Name,
		/// and any other type throws.
		/// </summary>
		public void PopulateAssetsForBundling(IDictionary<string, HashSet<string>> bundlesToAssets)
		{
			//check to see if our table is associate with an asset bundle and a specific property
            IEnumerable<KeyValuePair<System.Reflection.PropertyInfo, AssetBundleAttribute>> propEnum = GetPropertiesAndAssetBundleAttributes();
            foreach (var pair in Objects)
            {
	            //check to see if the property is set
	            foreach (var propAttrPair in propEnum)
				{
					var assetBundleName = propAttrPair.Value.AssetBundle;
					var value = propAttrPair.Key.GetValue(pair.Value, null);
					if (value == null)
						continue;

					if (value is string)
						AddEntryToAssetBundleData(bundlesToAssets, assetBundleName, (string)value);
					else if (value is DataID)
					{
						DataID assetID = (DataID)value;
						AddEntryToAssetBundleData(bundlesToAssets, assetBundleName, assetID.Name);
					}
					else
						throw new Exception("Failed to add entry to asset bundle data. Type " + value.GetType().ToString() + " not supported.");
				}

	            //check to see if there are extra assets we should be pulling into our asset bundles
	            IAssetBundleManifestExtraEntryGenerator extraMapping = pair.Value as IAssetBundleManifestExtraEntryGenerator;
	            if (extraMapping == null)
		            continue;

	            IEnumerable<KeyValuePair<string, string>> extraMappings = extraMapping.GetExtraAssetsForBundling();
	            if (extraMappings == null)
		            continue;

	            // Each extra pair maps the asset name in Key to the bundle name in Value.
	            foreach (var extraPair in extraMappings)
		            AddEntryToAssetBundleData(bundlesToAssets, extraPair.Value, extraPair.Key);
            }
		}

		/// <summary>
		/// Creates a bundle's set on first use; a repeated asset name is stored only once.
		/// </summary>
		void AddEntryToAssetBundleData(IDictionary<string, HashSet<string>> bundlesToAssets, string assetBundleName, string assetName)
		{
			HashSet<string> assetBundle = null;
			if (!bundlesToAssets.TryGetValue(assetBundleName, out assetBundle))
			{
				assetBundle = new HashSet<string>();
				bundlesToAssets[assetBundleName] = assetBundle;
			}

			assetBundle.Add(assetName);
		}

		/// <summary>
		/// Reads only the public properties of T, ignores inherited attributes on each property,
		/// and keeps the first AssetBundleAttribute found on each.
		/// </summary>
		IEnumerable<KeyValuePair<System.Reflection.PropertyInfo, AssetBundleAttribute>> GetPropertiesAndAssetBundleAttributes()
		{
			//get the attributes
			var propAttrPairs = new List<KeyValuePair<System.Reflection.PropertyInfo, AssetBundleAttribute>>();
			var properties = typeof(T).GetProperties();
			foreach (var prop in properties)
			{
				AssetBundleAttribute[] attributes = (AssetBundleAttribute[])prop.GetCustomAttributes(typeof(AssetBundleAttribute), false);
				if(attributes.Length == 0)
					continue;

				propAttrPairs.Add(new KeyValuePair<System.Reflection.PropertyInfo, AssetBundleAttribute>(prop, attributes[0]));
			}

			return propAttrPairs;
		}
	}
}
