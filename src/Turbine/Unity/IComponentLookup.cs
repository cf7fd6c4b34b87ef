/*
 * Finds one component, or all components, of a given type on a game object.
 */
using System;

using UnityEngine;

namespace Turbine.Unity
{
	public interface IComponentLookup
	{
		Component GetComponent (GameObject gameObject, Type componentType);

		Component [] GetComponents (GameObject gameObject, Type componentType);
	}
}
