/*
 * Sort order choices, with Default as the zero value ahead of Ascending and Descending.
 */
namespace Turbine.Data
{
	public enum SortOrder
	{
		Default,
		Ascending,
		Descending
	}
}
