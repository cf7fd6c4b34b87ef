/*
 * Declares a provider type with an empty constructor and no other members.
 */
namespace Turbine.Resources.ResourceProviders.Validating
{
	public class ValidatingResourceProvider
	{
		public ValidatingResourceProvider()
		{
		}
	}
}
