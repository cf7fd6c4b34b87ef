/*
 * Wraps removal of one existing object from one map layer as an undoable command. Do queues a
 * deferred removal and Undo queues a deferred re-add of the same object instance. Each marks the
 * layer dirty only after its deferred step completes, and any error raised in that deferred chain
 * is logged.
 */
using GameShared.Map;
using Newtonsoft.Json.Linq;
using Turbine.Threading.Deferrable;
using UnityEngine;

internal class EraserCommand : IToolCommand
{
    #region Member Fields
    private MapLayerType m_workingLayer;
    private IMapObject m_deletionTarget;
    #endregion

    #region Constructors

    public EraserCommand(MapLayerType layer, IMapObject mapObject)
    {
        m_workingLayer = layer;
        m_deletionTarget = mapObject;
    }
    #endregion

    #region Tool Functions
    public void Do()
    {
        MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(m_workingLayer)
            .DeferredRemove(m_deletionTarget)
            .Then(() => MapEditor.CurrentEditor.DirtyLayer(m_workingLayer))
            .Catch(exception => Debug.LogException(exception));


        // This log runs right after the removal is queued, so it can appear before the removal has
        // actually finished.
        Debug.Log("Erasing " + m_deletionTarget.TypeID.Name + " at location " + m_deletionTarget.Extents.Position + " on the " + m_workingLayer + " layer");
    }

    public void Undo()
    {
        MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(m_workingLayer)
            .DeferredAdd(m_deletionTarget)
            .Then(() => MapEditor.CurrentEditor.DirtyLayer(m_workingLayer))
            .Catch(exception => Debug.LogException(exception));

        Debug.Log("Undoing erasing of " + m_deletionTarget.TypeID.Name + " at location " + m_deletionTarget.Extents.Position + " on the " + m_workingLayer + " layer");
    }

    #endregion
}
