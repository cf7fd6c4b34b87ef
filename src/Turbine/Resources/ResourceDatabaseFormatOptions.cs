/*
 * Empty sealable options object that ResourceDatabase.ToStream registers for writers when one is
 * given.
 */
using Turbine.ComponentModel;

namespace Turbine.Resources
{
	public class ResourceDatabaseFormatOptions 
		: SealableObject
	{
	}
}
