/*
 * Shows the map coordinates under the center of the map camera's screen in two text fields. Until
 * a MapPresenter exists, Init fails each frame and the container stays hidden. Init then takes the
 * presenter's camera, caches the screen center, and shows the container. Update rewrites the text
 * only after the camera moves 0.05 or more on x or z.
 */
using UnityEngine;
using GameClient;
using UnityEngine.UI;

public class GetCoordinates : MonoBehaviour 
{
	public GameCameraDirector mapCameraController;

	private Vector2 cameraMid;
    private Vector3 cachedCamPosition;

	//Containers
	public GameObject coordinatesContainer;
	public Text xCoord;
	public Text zCoord;

	private void OnEnable() 
	{
        // Hides the container only while no camera is assigned yet.
        if (this.mapCameraController == null )
		{
			coordinatesContainer.SetActive (false);
		}
	}

	private bool Init() 
	{
        if ( MapPresenter.Current == null )
		{
			return false;
		}

        this.mapCameraController = MapPresenter.Current.MapCameraController;
		// The screen center is computed once in Init. Later changes to the camera's pixel size do
		// not update it.
		this.cameraMid = new Vector2(this.mapCameraController.PixelWidth / 2, this.mapCameraController.PixelHeight / 2);
		coordinatesContainer.SetActive (true);

		return true;
	}

	// Update is called once per frame
	void Update () 
	{
		if (this.mapCameraController == null && Init () == false) 
		{
			return;
		}

		// See if we need to update the coordinates
		Vector3 camTransform = this.mapCameraController.transform.position - this.cachedCamPosition;
		// The offset is measured from the position at the last update, so small moves add up.
		// Example: moves of 0.03 then 0.03 on x skip the first frame and update on the second.
		if (Mathf.Abs(camTransform.x) < 0.05f && Mathf.Abs(camTransform.z) < 0.05f)
		{
			return;
		}

		UpdateCoordinates();
	}

	private void UpdateCoordinates() 
	{	
        this.cachedCamPosition = this.mapCameraController.transform.position;
        Vector3 mapCenter = CameraDirectorUtils.ProjectScreenToWorldPoint(this.mapCameraController.ActiveCamera, this.cameraMid);

		// The "0" format prints a whole number with no decimals.
		xCoord.text = mapCenter.x.ToString("0");
		zCoord.text = mapCenter.z.ToString ("0");
	}
}
