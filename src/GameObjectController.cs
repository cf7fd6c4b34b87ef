/*
 * Offers boolean setters that switch the activation of this object, its whole subtree, its first
 * child or that child's subtree, or a serialized custom target.
 */
using System.Collections;
using System.Collections.Generic;
using Turbine.Logging;
using UnityEngine;

public class GameObjectController : MonoBehaviour {

    [SerializeField]
    private GameObject CustomTarget;

    private IEnumerator SetActiveState(bool state)
    {
        yield return null;
        gameObject.SetActive(state);
    }

    public bool ActiveSelfRecursive
    {
        set {
            SetActiveRecursively(gameObject, value);
        }

    }

    public bool ActiveSelf
    {
        get => gameObject.activeSelf;
        set
        {
            if (gameObject == null)
            {
                 return;
            }

            gameObject.SetActive(value);
       }
    }

    /// <summary>
    /// Sets the given object first and then each child depth first, so every descendant's own
    /// active flag ends up equal to the argument, not just the root's.
    /// </summary>
    void SetActiveRecursively(GameObject gameObject, bool active)
    {
        gameObject.SetActive(active);
        for (int i=0; i < gameObject.transform.childCount; i++)
        {
            SetActiveRecursively(gameObject.transform.GetChild(i).gameObject, active);
        }
    }

    public bool ActiveChild
    {
        set {
            // Only the child at index 0 is affected; with no children the setter does nothing.
            if (gameObject.transform.childCount == 0) return;

            GameObject child = gameObject.transform.GetChild(0).gameObject;
            if (value)
            {
                child.SetActive(true);
            }
            else if (child.activeSelf)
            {
                // Deactivation is skipped when the child is already inactive, while activation is
                // always applied.
                child.SetActive(false);
            }
        }
    }

    public bool ActiveChildRecursive
    {
        set {
            if (gameObject.transform.childCount == 0) return;

            GameObject child = gameObject.transform.GetChild(0).gameObject;
            SetActiveRecursively(child, value);
        }
    }

    public bool ActiveCustomTarget
    {
        set
        {
            // Without a custom target the setter logs an error with this object's name and changes
            // nothing.
            if (CustomTarget == null)
            {
                LogManager.GetLogger<GameObjectController>().Error(string.Format("Error: no custom target specified for GameObjectController script. ( {0} )",
                    this.gameObject.name));
                return;
            }

            if (value)
            {
                CustomTarget.SetActive(true);
            }
            else if (CustomTarget.activeSelf)
            {
                CustomTarget.SetActive(false);
            }
        }
    }
}
