/*
 * Serializable enum with four values, from FullHealth to Repairing.
 */
using System;

[Serializable]
public enum CityDefenseState
{
	FullHealth,
	OnFire,
	Damaged,
	Repairing
}
