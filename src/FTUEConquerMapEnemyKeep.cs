/*
 * Publishes the scene's enemy keep instance in Current when it wakes.
 */
using UnityEngine;

public class FTUEConquerMapEnemyKeep :MonoBehaviour{

	public static FTUEConquerMapEnemyKeep Current;

	void Awake()
	{
		Current = this;
	}
}
