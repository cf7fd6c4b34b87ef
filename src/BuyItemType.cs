/*
 * Serializable enum with two values, inventory and immediate.
 */
using System;

[Serializable]
public enum BuyItemType
{
	inventory,
	immediate
}
