/*
 * Toggles terrain editing from a UI button. Each TileTerrainOn call alternates between playing the
 * intro, enabling the brush and tilting the camera straight down, and playing the outro, disabling
 * the brush and tilting back to 45 degrees.
 */
using UnityEngine;

public class TileButtonManager : MonoBehaviour {
    [SerializeField]
    private GameObject m_TerrainBrush;
    [SerializeField]
    private GameObject m_TileButtonUI;
    private Transform TiltCam;
    private bool m_TileUICheck = false;
	// Use this for initialization
	void Start ()
    {
        // GameObject.Find returns null if no object has this name, so it must exist in the scene.
        TiltCam = GameObject.Find("MapCamera_TILT").transform;
    }
	
    public void TileTerrainOn(string toParse)
    {
        if(!m_TileUICheck)
        {
            m_TileButtonUI.GetComponent<Animator>().SetTrigger("Intro");
            m_TerrainBrush.SetActive(true);
            m_TileUICheck = true;
            TiltCam.transform.localEulerAngles = new Vector3(90, 0, 0);
        }
        else
        {
            m_TileButtonUI.GetComponent<Animator>().SetTrigger("Outro");
            m_TerrainBrush.SetActive(false);
            m_TileUICheck = false;
            TiltCam.transform.localEulerAngles = new Vector3(45, 0, 0);
        }
    }
}
