/*
 * Writer for dynamic population info. The constructor ignores its arguments, and every write
 * resolves successfully without storing anything.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Threading.Deferrable;

namespace GameClient.MapGeneration
{
	public abstract class DynamicMapPopulationInfoWriter : IStaticDataWriter<int>
	{
		public DynamicMapPopulationInfoWriter(string objectName, MapRect extents, DynamicMapPopulationMetadata metadata)
		{
		}

		#region IStaticDataWriter<int> Implementation

		public IPromise WriteStaticData(int obj)
		{
			// This is an already-completed successful promise, returned whatever value is passed.
			return Promise.Success;
		}
		#endregion // IStaticDataWriter<int> Implementation
	}
}
