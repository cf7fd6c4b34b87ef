/*
 * Holds fixed bag name strings so every caller uses the same spelling. Each is a compile-time
 * constant, so assemblies that use one embed its value when they are built.
 */
using Turbine;

namespace GameShared
{
	#region Reserved Bag Name constants

	public static class ReservedBagNames
	{
		public const string PaperDoll = "paperdoll";
		public const string Boosts = "boosts";
		public const string BuildingExternal = "buildingExternal";
		public const string Builder = "builder";
		public const string Wallet = "wallet";
		public const string BuildingFixed = "buildingFixed";
		public const string Army = "army";
		public const string Wounded = "wounded";
		public const string Trap = "trap";
		public const string Item = "item";
		public const string Material = "material";
		public const string Equipment = "equipment";
		public const string Crafting = "crafting";
		public const string Research = "research";
		public const string Researcher = "researcher";
	}
	
	#endregion
}
