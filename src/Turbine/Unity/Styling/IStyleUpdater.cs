/*
 * Checks and performs style refreshes per GameObject, with a notification for when its styles are
 * updated.
 */
using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface IStyleUpdater
  {
    bool IsScheduledForRefresh(GameObject gameObject);
    void Refresh(GameObject gameObject);
    void OnStylesUpdated(GameObject gameObject);
  }
}
