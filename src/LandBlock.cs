/*
 * Serializable per-block map data: name key, renderer, color index, type, and optional army and
 * banner objects.
 */
using UnityEngine;

[System.Serializable]
public class LandBlock {
	public string m_LandBlockName;
	public MeshRenderer m_MeshRenderer;
	public int m_ColorID;

	[HideInInspector]
	public eLandBlockType m_LandBlockType;
	public GameObject m_ArmyPrefab;

	public GameObject m_BannerPrefab;
}
