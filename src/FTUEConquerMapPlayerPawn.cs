/*
 * Publishes the player pawn in Current and hides its first child on Awake until Activate shows it.
 */
using GameClient;
using UnityEngine;

public class FTUEConquerMapPlayerPawn : MonoBehaviour
{
	public static FTUEConquerMapPlayerPawn Current;

	private Transform child;

	void Awake()
	{
		Current = this;
		child = transform.GetChild(0);
		child.gameObject.SetActive(false);
	}

	public void Activate()
	{
		child.gameObject.SetActive(true);
	}
}
