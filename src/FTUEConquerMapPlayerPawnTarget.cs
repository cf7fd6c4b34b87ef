/*
 * Publishes the pawn target instance in the static Current on Awake.
 */
using UnityEngine;

public class FTUEConquerMapPlayerPawnTarget : MonoBehaviour
{
	public static FTUEConquerMapPlayerPawnTarget Current;

	void Awake()
	{
		Current = this;
	}
}
