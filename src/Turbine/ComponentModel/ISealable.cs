/*
 * Contract for sealing an object and reporting it; options built by CreateOptions are sealed after
 * configuration.
 */
namespace Turbine.ComponentModel
{
	public interface ISealable
	{
		void Seal();

		bool IsSealed { get; }
	}
}
