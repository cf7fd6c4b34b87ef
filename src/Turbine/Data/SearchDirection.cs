/*
 * Search direction choices, with Default as the zero value ahead of Forwards and Backwards.
 */
namespace Turbine.Data
{
	public enum SearchDirection
	{
		Default,
		Forwards,
		Backwards
	}
}
