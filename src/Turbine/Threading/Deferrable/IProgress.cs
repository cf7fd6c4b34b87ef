/*
 * Progress contract reporting only whether work is completed.
 */
namespace Turbine.Threading.Deferrable
{
	public interface IProgress
	{
		bool IsCompleted { get; }
	}
}
