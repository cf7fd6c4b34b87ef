/*
 * Interface to start an asynchronous load, clear loaded data, or cancel loading.
 */
using Turbine.Threading.Deferrable;

public interface ILoadingDataContext
{
    IPromise BeginLoad();

    void ClearLoadedData();

    void CancelLoadingData();
}
