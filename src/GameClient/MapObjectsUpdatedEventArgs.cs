/*
 * Collects, for one map layer, the objects that a change added, removed or updated, for event
 * handlers to read. Each set is a HashSet, so marking an object twice records it only once. Clear
 * empties all three sets so one instance can be reused across updates.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;

namespace GameClient
{
  public class MapObjectsUpdatedEventArgs : EventArgs
  {
    public MapObjectsUpdatedEventArgs(MapLayerType type)
    {
      Type = type;
      Added = new HashSet<IMapObject>();
      Removed = new HashSet<IMapObject>();
      Updated = new HashSet<IMapObject>();
    }

    public MapLayerType Type
    {
      get; private set;
    }

    public HashSet<IMapObject> Added
    {
      get; private set;
    }

    public HashSet<IMapObject> Removed
    {
      get; private set;
    }

    public HashSet<IMapObject> Updated
    {
      get; private set;
    }

    public void Clear()
    {
      Added.Clear();
      Removed.Clear();
      Updated.Clear();
    }

    public void MarkAdded(IMapObject node)
    {
      Added.Add(node);
    }

    public void MarkRemoved(IMapObject node)
    {
      Removed.Add(node);
    }

    public void MarkUpdated(IMapObject node)
    {
      Updated.Add(node);
    }
  }
}
