using UnityEngine;
using UnityEngine.UI;

public class ReadGridValues : MonoBehaviour
{
	Text m_Text;
	public Transform m_TargetTransform;


	void Start()
	{
		//Fetch the Text component.
		m_Text = GetComponent<Text>();

	}

	void Update()
	{
		//The int casting truncates the position to whole grid values
		Vector3 position = m_TargetTransform.position;
		// A cast to int truncates toward zero, so -0.7 shows as 0, while world Z is displayed as
		// the grid y.
		m_Text.text = "x: " + (int)position.x + ",  y: " + (int)position.z;
	}
}
