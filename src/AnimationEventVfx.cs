/*
 * Turns entries of a serialized GameObject array on or off by index. Any failure during the lookup
 * or the activation is rethrown as an InvalidOperationException that names this object and the
 * index.
 */
using UnityEngine;


public class AnimationEventVfx : MonoBehaviour {
    
    [SerializeField] GameObject[] m_VfxGameObjects;

    public void EnableVfx(int i) {
        try {
            m_VfxGameObjects[i].SetActive(true);
        } catch {
            throw new System.InvalidOperationException(string.Format("failed to activate vfx for object {0}, bad index [{1}]", gameObject.name, i));
        }
    }

    public void DisableVfx(int i) {
        try {
            m_VfxGameObjects[i].SetActive(false);
        } catch {
            throw new System.InvalidOperationException(string.Format("failed to activate vfx for object {0}, bad index [{1}]", gameObject.name, i));
        }
    }
}
