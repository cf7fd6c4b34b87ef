/*
 * Interface for objects that report a resync importance and resync for a given reason.
 */
using Turbine.Threading.Deferrable;

public interface IResyncable
{
    ResyncImportanceType ResyncImportance { get; }
    IPromise Resync(ResyncReason reason);
}
