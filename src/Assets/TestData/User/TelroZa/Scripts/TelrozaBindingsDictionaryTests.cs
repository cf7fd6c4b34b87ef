using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using UnityEngine;

namespace Assets.TestData.User.TelroZa.Scripts
{
	/// <summary>
	/// This simple script is meant to provide a dictionary (IDictionary[string, object] to the binding system for use in a game.
	/// This is intended to show how binding could be used between C# code and ausio, and exemplifies one way that
	/// binding system could be used.
	/// </summary>
	public class TelrozaBindingsDictionaryTests : NotificationMonoBehaviour
	{
		/// <summary>
		/// The setter raises no change notification, so bindings read whatever is here at bind
		/// time.
		/// </summary>
		public IDictionary<string, object> Values { get; set; }
		
		public void Start()
		{
			// Filled in Start; before that Values is null.
			Values = new Dictionary<string, object>();
			Values.Add("Int", 10);
			Values.Add("Float", 3.14159270f);
			Values.Add("String", "Hello, world!");
			Values.Add("Color", Color.blue);
		}
	}
}
