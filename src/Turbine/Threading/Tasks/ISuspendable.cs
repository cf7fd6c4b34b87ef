/*
 * Declares suspend and resume operations, with IsSuspended reporting the current state.
 */
namespace Turbine.Threading.Tasks {
		public interface ISuspendable {
				bool IsSuspended {
						get;
				}
				void Suspend();
				void Resume();
		}
}
