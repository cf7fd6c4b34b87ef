/*
 * Class-level markers: one lists extra importer types to run with a table's importer, and the
 * other skips its deleted-DataID check.
 */
using System;
using Turbine;
using Newtonsoft.Json;

namespace GameShared{
	[AttributeUsage(AttributeTargets.Class)]
	public class WorksheetExtraImporters : Attribute
	{
		public Type[] Importers { get; private set; }

		public WorksheetExtraImporters(params Type[] importers)
		{
			Importers = importers;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExcludeFromDataIDRemovalValidation : Attribute{
	}
}
