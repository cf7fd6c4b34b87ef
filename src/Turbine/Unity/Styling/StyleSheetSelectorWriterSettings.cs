/*
 * Options for comma spacing and line breaks when writing selector lists.
 */
namespace Turbine.Unity.Styling
{
	public class StyleSheetSelectorWriterSettings
	{
		public bool WriteSpaceBeforeComma { get; set; }

		public bool WriteSpaceAfterComma { get; set; } = true;

		public bool WriteSelectorsOnIndividualLines { get; set; } = true;
	}
}
