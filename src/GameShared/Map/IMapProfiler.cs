/*
 * Creates profile region IDs by type or name and returns disposables from Capture. Init sets it
 * up, and Update takes elapsed time.
 */
using System;
using Turbine.Diagnostics;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared.Map
{
    public interface IMapProfiler
    {
        void Init();

        void Update(float deltaTime);

        ProfileRegionId CreateMapProfilerID<T>(string name);

        ProfileRegionId CreateMapProfilerID(Type type, string name);

        IDisposable Capture(ProfileRegionId id);
    }
}
