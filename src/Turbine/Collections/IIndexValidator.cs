/*
 * Contract for deciding whether an array of index values is acceptable.
 */
namespace Turbine.Collections
{
	public interface IIndexValidator
	{
		bool IsValidIndex( object[] indices );
	}
}
