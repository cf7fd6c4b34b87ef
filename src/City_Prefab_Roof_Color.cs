/*
 * Temp deactivates every object in both editor-assigned roof arrays, hiding the main and detail
 * roof sprites.
 */
using UnityEngine;

public class City_Prefab_Roof_Color : MonoBehaviour {
	//RoofMainSprites
	[SerializeField] GameObject[] m_RoofSpriteMain;

	//RoofDetailSprites
	[SerializeField] GameObject[] m_RoofSpriteSecondary;

	void Temp(){
		foreach (GameObject item in m_RoofSpriteMain) {
			item.SetActive(false);
		}
		foreach (GameObject item in m_RoofSpriteSecondary) {
			item.SetActive(false);
		}
	}
}
