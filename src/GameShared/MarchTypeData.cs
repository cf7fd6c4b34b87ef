/*
 * Defines the worksheet-imported settings of one march type: data IDs of several calculations, a
 * stamina cost progression and a map marker override, plus a base speed and two flags. Verify
 * reports every broken reference to the ErrorCollector instead of stopping at the first one.
 * MarchTypeTable finds a row by building its ID from a fixed prefix and the march type name.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MarchTypeData : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField("Stamina Cost Progression")]
		public DataID StaminaCostProgression { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Base March Speed")]
		public double BaseMarchSpeed { get; private set; }

		[JsonProperty]
		[WorksheetField("Base March Speed Mod Calculation")]
		public DataID BaseMarchSpeedModCalculation { get; private set; }

		[JsonProperty]
		[WorksheetField("Conditional March Speed Mod Calculation")]
		public DataID ConditionalMarchSpeedModCalculation { get; private set; }

		[JsonProperty]
		[WorksheetField("Base Max March Size Calculation")]
		public DataID BaseMaxMarchSizeCalculation { get; private set; }

		[JsonProperty]
		[WorksheetField("Conditional Max March Size Calculation")]
		public DataID ConditionalMaxMarchSizeCalculation { get; private set; }

		[JsonProperty]
		[WorksheetField("Max March Distance Calculation")]
		public DataID MaxMarchDistanceCalculation { get; private set; }

		[JsonProperty]
		[WorksheetField("MapMarker Override")]
		public DataID MapMarkerOverride { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Can Rally")]
		public bool CanRally { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Inhibit Peace Shield")]
		public bool InhibitPeaceShield { get; private set; }

		/// <summary>
		/// Only the base speed mod calculation is mandatory; each other reference is checked
		/// against its table only when IsValid, so an unset ID passes.
		/// </summary>
		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			if(StaminaCostProgression.IsValid())
			{
				// The stamina cost progression must not decrease from one step to the next, and
				// its check reports under a sub-collector named after the progression.
				ProgressionVerifier.VerifyNonDecreasingProgression<long>(StaminaCostProgression, ec.Call(string.Format("VerifyNonDecreasing StaminaCostProgression {0}", StaminaCostProgression.Name)));
			}
			// Zero is rejected as well as negative speeds.
			if (BaseMarchSpeed <= 0)
			{
				ec.Add(string.Format("Base March Speed must be > 0 (found {0})", BaseMarchSpeed));
			}

			var calcTable = StaticDataProvider.Get<CalculationTable>();
			if (!calcTable.ContainsCalculation(BaseMarchSpeedModCalculation))
			{
				ec.Add(string.Format("Base march speed mod is not a calculation, found {0}", BaseMarchSpeedModCalculation));
			}
			if (ConditionalMarchSpeedModCalculation.IsValid() && !calcTable.ContainsCalculation(ConditionalMarchSpeedModCalculation))
			{
				ec.Add(string.Format("Conditional march speed mod is not a calculation, found {0}", ConditionalMarchSpeedModCalculation));
			}
			if (BaseMaxMarchSizeCalculation.IsValid() && !calcTable.ContainsCalculation(BaseMaxMarchSizeCalculation))
			{
				ec.Add(string.Format("Base max march size is not a calculation, found {0}", BaseMaxMarchSizeCalculation));
			}
			if (ConditionalMaxMarchSizeCalculation.IsValid() && !calcTable.ContainsCalculation(ConditionalMaxMarchSizeCalculation))
			{
				ec.Add(string.Format("Conditional max march size is not a calculation, found {0}", ConditionalMaxMarchSizeCalculation));
			}
			if (MaxMarchDistanceCalculation.IsValid() && !calcTable.ContainsCalculation(MaxMarchDistanceCalculation))
			{
				ec.Add(string.Format("Max march distance is not a calculation, found {0}", MaxMarchDistanceCalculation));
			}

			// A map marker override is optional, but a set one must exist in the MapMarkerTable.
			var markerTable = StaticDataProvider.Get<MapMarkerTable>();
			if (MapMarkerOverride.IsValid() && !markerTable.Contains(MapMarkerOverride))
			{
				ec.Add(string.Format("MapMarker Override is not a MapMarker, found {0}", MapMarkerOverride));
			}
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class MarchTypeTable : StaticDataObjectTable<MarchTypeData>
	{
		const string _marchDataTypePrefix = "marchData_";
		/// <summary>
		/// The lookup key is the ID of the prefixed name, so march type "scout" resolves to the ID
		/// of "marchData_scout", which is then passed to the table's Get.
		/// </summary>
		public MarchTypeData GetDataForMarchType(string marchType)
		{
			long ID = DataID.GetID(_marchDataTypePrefix + marchType);
			return Get(ID);
		}
	}
}
