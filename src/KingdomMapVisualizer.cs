/*
 * Fades region and territory map overlays according to camera zoom. Start clones
 * m_LightColorMaterial into one region and one territory material per entry of m_Colors, indexes
 * every land block by name, assigns materials by each block's m_ColorID and fetches the Kingdom
 * camera's zoom control. Each Update maps the zoom to a level, eases the overlay alphas toward
 * that level's goals, and post_update pushes the alphas to global shader floats and the icon
 * canvas. Army prefabs are toggled only when an alpha snaps to its goal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameClient;

public class KingdomMapVisualizer : MonoBehaviour {

	/// RESEARCH NOTES

	// Different materials for everything (1 for region, 1 for territory)
	// Handling of switching by using a shader parameter to lerp final color between region and territory

	public  CameraZoomControl cameraZoomControl;

	public  float m_RegionHeight;
	public  float m_TerritoryHeight;
	public float m_PointOfInterestHeight;


	/// Country Materials and Texture Elements
	public Color[] m_Colors;
	public Material m_LightColorMaterial;
	/// <summary>
	/// Keyed by index into m_Colors, so every land block's m_ColorID must be a valid index.
	/// </summary>
	private Dictionary<int, Material> dict_region_materials;
	private Dictionary<int, Material> dict_territory_materials;

	/// Landblocks 
	public List<LandBlock> m_RegionLandblocks;
	public List<LandBlock> m_TerritoryLandblocks;
	/// <summary>
	/// Keyed by m_LandBlockName. Territories are added after regions, so a territory with a
	/// region's name replaces that region.
	/// </summary>
	private Dictionary<string,LandBlock> dict_landblocks;

	public CanvasGroup m_IconCanvasGroup;

	public float curr_alpha_kingdom = 0;
	public float curr_alpha_territory = 0;
	public bool changing_state = false;
	public float goal_kingdom = 0;
	public float goal_territory = 0;
	public float goal_poi = 0;
	public float curr_poi = 0;
	public float m_OverlaySpeedTransition;

	public bool post_update_completed;

	[Header("Debug Status")]
	public int curr_zoom_level = 0;

	private void prepare_visualization()
	{
		dict_landblocks = new Dictionary<string, LandBlock>();
		dict_region_materials = new Dictionary<int, Material>();
		dict_territory_materials = new Dictionary<int, Material>();

		// Each color gets two material instances so _IsRegion can differ while _Color matches.
		for(int i = 0; i < m_Colors.Length; i++)
		{
			dict_region_materials[i] = new Material(m_LightColorMaterial);
			dict_territory_materials[i] = new Material(m_LightColorMaterial);
			dict_region_materials[i].SetColor("_Color", m_Colors[i]);
			dict_region_materials[i].SetFloat("_IsRegion", 1);
			dict_territory_materials[i].SetFloat("_IsRegion", 0);
			dict_territory_materials[i].SetColor("_Color",m_Colors[i]);
		}

		for(int i = 0; i < m_RegionLandblocks.Count; i++)
		{
			m_RegionLandblocks[i].m_LandBlockType = eLandBlockType.Region;
			dict_landblocks[m_RegionLandblocks[i].m_LandBlockName] = m_RegionLandblocks[i];
		}

		for(int i = 0; i < m_TerritoryLandblocks.Count; i++)
		{
			m_TerritoryLandblocks[i].m_LandBlockType = eLandBlockType.Territory;
			dict_landblocks[m_TerritoryLandblocks[i].m_LandBlockName] = m_TerritoryLandblocks[i];	
		}
		curr_alpha_kingdom = 0;
		curr_alpha_territory = 0;

	}

	private void update_visualization(bool update_materials_based_on_colorid, bool update_army_prefab)
	{
		string[] keys = System.Linq.Enumerable.ToArray(dict_landblocks.Keys);

		if(update_materials_based_on_colorid)
		{
			for(int i = 0; i < keys.Length; i++)
			{
				if(dict_landblocks[keys[i]].m_LandBlockType == eLandBlockType.Region)
					dict_landblocks[keys[i]].m_MeshRenderer.material = dict_region_materials[dict_landblocks[keys[i]].m_ColorID];
				else
					dict_landblocks[keys[i]].m_MeshRenderer.material = dict_territory_materials[dict_landblocks[keys[i]].m_ColorID];	
			}	
		}

		if(update_army_prefab)
		{
			for(int i = 0; i < keys.Length; i++)
			{
				if(dict_landblocks[keys[i]].m_LandBlockType == eLandBlockType.Region)
				{
					if(dict_landblocks[keys[i]].m_ArmyPrefab != null)
					{
						// Exact comparison works because Update assigns the goal value directly
						// when snapping; mid-fade neither branch matches and the army keeps its
						// state.
						if(curr_alpha_kingdom == 1)
							dict_landblocks[keys[i]].m_ArmyPrefab.SetActive(true);
						else if(curr_alpha_kingdom == 0)
							dict_landblocks[keys[i]].m_ArmyPrefab.SetActive(false);
					}
				}
				else
				{
					if(dict_landblocks[keys[i]].m_ArmyPrefab != null)
					{
						if(curr_alpha_territory == 1)
							dict_landblocks[keys[i]].m_ArmyPrefab.SetActive(true);
						else if(curr_alpha_territory == 0)
							dict_landblocks[keys[i]].m_ArmyPrefab.SetActive(false);
					}
				}
			}	
		}

		// Marks the army state as current, so post_update skips this call until an alpha next
		// snaps.
		post_update_completed = true;
		
	}

	// Use this for initialization
	void Start () {
		// Both overlays start hidden.
		Shader.SetGlobalFloat("_AlphaKingdom", 0);
		Shader.SetGlobalFloat("_AlphaTerritory", 0);
		this.prepare_visualization();
		post_update_completed = false;
		this.update_visualization(true,true);
		// A camera must already be registered for Kingdom mode when Start runs.
		cameraZoomControl = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.Kingdom).ZoomControl;
	}


	void Update () 
	{

		// Level 1 is a zoom at most m_RegionHeight and above m_TerritoryHeight, level 2 is at or
		// below m_TerritoryHeight, and level 0 is anything else; goals are rewritten only when the
		// level changes.
		if(cameraZoomControl.CurrentZoom <= this.m_RegionHeight && cameraZoomControl.CurrentZoom > m_TerritoryHeight)
		{
			if(curr_zoom_level != 1)
			{
				curr_zoom_level = 1;
				goal_kingdom = 1;
				goal_territory = 0;
			}
		}
		else if(cameraZoomControl.CurrentZoom <= m_TerritoryHeight)
		{
			if(curr_zoom_level != 2)
			{
				curr_zoom_level = 2;
				goal_kingdom = 0;
				goal_territory = 1;
			}	
		}
		else
		{
			if(curr_zoom_level != 0)
			{	
				curr_zoom_level = 0;
				goal_kingdom = 0;
				goal_territory = 0;
			}
		}
		if(cameraZoomControl.CurrentZoom < m_PointOfInterestHeight)
				goal_poi = 1;
			else
				goal_poi = 0;
		// Eases toward the goal each frame, but unlike the alphas, curr_poi is never snapped onto
		// it.
		if(goal_poi != curr_poi)
			curr_poi = Mathf.Lerp(curr_poi,goal_poi, Time.deltaTime * m_OverlaySpeedTransition);

		if(goal_kingdom != curr_alpha_kingdom)
		{
			// Eases until the gap is 0.1 or less, then snaps; e.g. with speed 2 at 60 fps each
			// frame closes about 3.3% of the gap, and once the alpha reaches about 0.92 it jumps
			// to 1 and requests an army refresh.
			if(Mathf.Abs(goal_kingdom - curr_alpha_kingdom) > 0.1f)
				curr_alpha_kingdom = Mathf.Lerp(curr_alpha_kingdom, goal_kingdom, Time.deltaTime * m_OverlaySpeedTransition);
			else
			{
				curr_alpha_kingdom = goal_kingdom;
				post_update_completed = false;
			}
		}

		if(goal_territory != curr_alpha_territory)
		{
			if(Mathf.Abs(goal_territory - curr_alpha_territory) > 0.1f)
				curr_alpha_territory = Mathf.Lerp(curr_alpha_territory,goal_territory, Time.deltaTime * m_OverlaySpeedTransition);
			else
			{
				curr_alpha_territory = goal_territory;
				post_update_completed = false;
			}
		}

		this.post_update();

		// Check for color updates
		for(int i = 0; i < m_Colors.Length; i++)
		{
			// Reapplied every frame, so edits to m_Colors at runtime reach the material instances.
			dict_region_materials[i].SetColor("_Color", m_Colors[i]);
			dict_territory_materials[i].SetColor("_Color", m_Colors[i]);
		}
	}	

	private void post_update()
	{
		if(!post_update_completed)
			this.update_visualization(false,true);

		// The icon canvas fades in below m_PointOfInterestHeight.
		this.m_IconCanvasGroup.alpha = curr_poi;

		Shader.SetGlobalFloat("_AlphaKingdom", curr_alpha_kingdom);
		Shader.SetGlobalFloat("_AlphaTerritory", curr_alpha_territory);
	}

	/// <summary>
	/// Fades both alphas together over about 1.25 seconds at rate 0.8, with changing_state true
	/// while running. Each step lerps from the already-moved value with a growing t, so the fade
	/// speeds up before the final assignment; the parameters shadow the goal fields.
	/// </summary>
	private IEnumerator DoStateChangeKingdom(float goal_kingdom, float goal_territory)
	{
		changing_state = true;
		float time_increment = 0;
		float rate = 0.8f;
		while(time_increment < 1.0f)
		{
			time_increment += Time.deltaTime * rate;

			curr_alpha_kingdom = Mathf.Lerp(curr_alpha_kingdom,goal_kingdom,time_increment);
			Shader.SetGlobalFloat("_AlphaKingdom", curr_alpha_kingdom);
			curr_alpha_territory = Mathf.Lerp(curr_alpha_territory,goal_territory,time_increment);
			Shader.SetGlobalFloat("_AlphaTerritory", curr_alpha_territory);
			yield return null;
		}

		curr_alpha_kingdom = goal_kingdom;
		curr_alpha_territory = goal_territory;
		changing_state = false;
	}
}
