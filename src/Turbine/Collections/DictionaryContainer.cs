/*
 * Keeps a Dictionary that Unity can serialize by copying it into two parallel lists, keys and
 * values, before serialization. After deserialization it rebuilds the dictionary from those lists
 * and then drops them. Subclasses can override either step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Turbine.Collections
{
	public class DictionaryContainer <TKey, TValue> : ISerializationCallbackReceiver
	{
		public DictionaryContainer ()
		{
			Dictionary = new Dictionary<TKey, TValue> ();
		}

		public Dictionary<TKey, TValue> Dictionary {
			get;
			protected set;
		}

		[SerializeField] private List<TKey> serializedKeys;

		protected List<TKey> SerializedKeys {
			get
			{
				return serializedKeys;
			}
			set 
			{
				serializedKeys = value;
			}
		}

		[SerializeField] private List<TValue> serializedValues;

		protected List<TValue> SerializedValues {
			get
			{
				return serializedValues;
			}
			set
			{
				serializedValues = value;
			}
		}

		public void OnAfterDeserialize ()
		{
			Dictionary.Clear ();
			Deserialize ();
		}

		public void OnBeforeSerialize ()
		{
			Serialize ();
		}

		protected virtual void Serialize ()
		{
			// The Keys and Values of one Dictionary enumerate in matching order, so index i in
			// both lists forms one pair.
			serializedKeys = Dictionary.Keys.ToList ();
			serializedValues = Dictionary.Values.ToList ();
		}

		protected virtual void Deserialize ()
		{
			if (serializedKeys == null || serializedValues == null) {
				return;
			}

			// On a count mismatch no entry is added, so after OnAfterDeserialize the dictionary
			// stays empty. A duplicate or null key makes Add throw partway through the loop.
			if (serializedKeys.Count != serializedValues.Count) {
				Debug.LogError (string.Format ("DictionaryContainer key/value length mismatch. Keys has {0} entries and values has {1} entries. Serialization aborted.", serializedKeys.Count, serializedValues.Count));
			} else {
				for (int i = 0; i < serializedKeys.Count; i++) {
					Dictionary.Add (serializedKeys [i], serializedValues [i]);
				}
			}

			serializedKeys = null;
			serializedValues = null;
		}
	}
}
