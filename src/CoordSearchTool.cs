/*
 * Reads two typed whole-number coordinates to move the camera, and toggles the panel holding those
 * fields.
 */
using GameClient;
using UnityEngine;
using UnityEngine.UI;

public class CoordSearchTool : MonoBehaviour
{
	public InputField XCoordinate;
	public InputField YCoordinate;
	public GameObject SearchField;
	public CameraTranslationControl translator;

	public void CoordSearch()
	{

		int x;
		int y;
		// Empty or non-integer input moves nothing; the Y field maps to world z, so 12 and 40 give
		// (12, 0, 40).
		if (int.TryParse(XCoordinate.text, out x) && int.TryParse(YCoordinate.text, out y))
		{
			translator.MoveTo(new Vector3(x, 0, y));
		}

	}

	public void SearchFieldEnabled()
	{

		if (SearchField.activeSelf)
		{
			SearchField.SetActive(false);
		}
		else
		{
			SearchField.SetActive(true);
		}

	}

}
