/*
 * Publishes the player camp in Current on Awake; Deactivate hides its first child.
 */
using UnityEngine;

public class FTUEConquerMapPlayerCamp : MonoBehaviour
{
	public static FTUEConquerMapPlayerCamp Current;

	private Transform child;

	void Awake()
	{
		Current = this;
		child = transform.GetChild(0);
	}

	public void Deactivate()
	{
		child.gameObject.SetActive(false);
	}
}
