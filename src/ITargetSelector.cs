/*
 * Interface that returns a target DataID, and returns a target amount through an out parameter
 * with a bool result.
 */
using GameClient;
using GameShared;
using Turbine.Collections;

public interface ITargetSelector
{
    DataID GetTargetDataID();
    bool GetTargetValue(out int targetAmount);
}
