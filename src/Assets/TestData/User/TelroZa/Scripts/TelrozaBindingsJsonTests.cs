/*
 * Exposes a JObject through a change-notifying property. On Start it fills the object with parsed
 * JSON holding an integer, a float, a string and a four-element color array, which gives bindings
 * a JSON data source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Turbine;
using Turbine.Unity;
using UnityEngine;

namespace Assets.TestData.User.TelroZa.Scripts
{
	/// <summary>
	/// Simple "application" to test bindings with a dictionary.
	/// </summary>
	public class TelrozaBindingsJsonTests : NotificationMonoBehaviour
	{	
		private JObject json;

		public JObject Json
		{
			get { return this.json; }
			set { this.SetProperty(ref this.json, value); }
		}
		
		public void Start()
		{
			Json = JObject.Parse(@"
{
  Int: 10,
  Float: 3.141592623,
  String: ""Hello, world!"",
  Color: [ 0.0, 0.0, 1.0, 1.0 ]
}");
		}
	}
}
