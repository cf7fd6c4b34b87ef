/*
 * Reads Avro data from JSON text by implementing Avro's Decoder over a Newtonsoft token reader.
 * Each read calls PreRead to take the next token, either the one cached by PeekToken or a fresh
 * one, then PostRead to count it against the context stack inherited from SerializerCommon. With
 * tags, records are JSON objects and a union is a one-entry object keyed by schema name; without
 * tags, records are arrays of values (one field bare) and a union is an [index, value] array.
 * PostRead closes a union wrapper once its second element is read, so the call sequence must
 * mirror the JsonEncoder that wrote the stream.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Avro;
using Avro.IO;

namespace GameShared
{
    public class JsonDecoder : JsonCommon, Avro.IO.Decoder
	{
		/// <summary>
		/// Snapshot of one token, needed because the reader moves on when PeekToken looks ahead.
		/// </summary>
		protected class ReaderState
		{
			public JsonToken TokenType;
			public object Value;

			public static ReaderState Create(JsonReader reader)
			{
				ReaderState state = new ReaderState();
				state.TokenType = reader.TokenType;
				state.Value = reader.Value;

				return state;
			}

			public override string ToString()
			{
				string valueString = "<null>";
				if (Value != null) {
					valueString = string.Format("{0}({1})", Value, Value.GetType().Name);
				}
				return string.Format("TokenType[{0}] Value[{1}]", TokenType, valueString);
			}
		}

		protected JsonReader m_reader;

		/// <summary>
		/// Token read ahead by PeekToken and not yet consumed; PreRead takes it before touching the
		/// stream again.
		/// </summary>
		protected ReaderState m_queuedState;
		protected ReaderState m_currentState;

		/// <summary>
		/// Schemas handed over by ReadUnionIndexList, used and cleared by the next ReadUnionIndex.
		/// </summary>
		protected IList<Schema> m_upcomingUnionSchemas = null;

		public JsonDecoder(SerializationOptions options)
		{
			m_options = options;
			// Date parsing is off so date-like strings stay strings; ReadString demands an exact
			// string value and would otherwise reject them.
			m_reader = new JsonTextReader(new StreamReader (options.DataStream)) { DateParseHandling = DateParseHandling.None };
		}

		protected override void AddDebugMessage(string message, params object[] args)
		{
		}

		/// <summary>
		/// Running out of tokens throws, so any read past the end fails instead of yielding an
		/// empty state.
		/// </summary>
		protected ReaderState ReadNext()
		{
			if (!m_reader.Read ()) {
				throw new Exception("Tried to read but the stream ended!\n{0}" + GetDebugLog());
			}
			return ReaderState.Create (m_reader);
		}

		protected JsonToken PeekToken
		{
			get {
				// Reads at most one token ahead; repeated peeks return the same cached token until
				// PreRead consumes it.
				if (m_queuedState == null) {
					m_queuedState = ReadNext ();
				}
				return m_queuedState.TokenType; 
			}
		}

		protected JsonToken CurrentToken
		{
			get { return m_currentState.TokenType; }
		}

		protected object CurrentValue
		{
			get { return m_currentState.Value; }
		}

		/// <summary>
		/// Must run before CurrentToken or CurrentValue are inspected; taking the queued token
		/// first means a peek never loses a token.
		/// </summary>
		protected void PreRead()
		{
			if (m_queuedState != null) {
				m_currentState = m_queuedState;
				m_queuedState = null;
			} else {
				m_currentState = ReadNext ();
			}
		}

		protected void PostRead()
		{
			// Counts the value just read as an element of the enclosing context; at top level the
			// stack is empty and nothing is counted.
			IncrementElementCount ();

			// A union wrapper holds exactly two elements, the type name or index and then the
			// value, so a count of 2 ends it. For {"Sword": 5}, the name makes 1 and 5 makes 2;
			// ReadMapNext consumes the closing brace and pops UnionMap, PopContext here removes
			// the Union context below it, and the recursive call counts the whole union as one
			// element of its parent.
			if(CurrentContextState() == SerializationState.UnionMap && CurrentElementCount() == 2)
			{
				ReadMapNext ();
				PopContext ();

				PostRead();
			}
			else if(CurrentContextState() == SerializationState.UnionArray && CurrentElementCount() == 2)
			{
				ReadArrayNext ();
				PopContext ();

				PostRead();
			}
		}

		protected void ValidateToken(JsonToken expectedToken)
		{
			if (CurrentToken != expectedToken) {
				throw new Exception(string.Format ("Reader token [{0}] does not match expected token [{1}]", m_currentState.TokenType, expectedToken));
			}
		}

		/// <summary>
		/// For values whose runtime type must equal T exactly (bool, string); a null or any other
		/// type throws, and the element is counted only after the check passes.
		/// </summary>
		protected T ReadCurrentValue<T>()
		{
			PreRead ();

			object value = CurrentValue;
			
			if (value == null || value.GetType () != typeof(T)) {
				string valueString = "<null>";
				if (value != null) {
					valueString = string.Format ("{0}({1})", value, value.GetType ().Name);
				}

				throw new Exception(string.Format ("Value [{0}] does not match target type [{1}]", valueString, typeof(T).Name));
			}

			PostRead ();

			return (T)value;
		}

		/// <summary>
		/// Numbers go through Convert.ChangeType because the reader reports integers as long and
		/// decimals as double; an int field read from 7 arrives as long 7 and becomes int 7, while
		/// a value out of T's range fails the conversion.
		/// </summary>
		protected T ReadCurrentNumber<T>()
		{
			PreRead();

			object value = CurrentValue;
			T converted;
			try
			{
				converted = (T)Convert.ChangeType(value, typeof(T));
			}
			catch(Exception exc)
			{
				throw new Exception(string.Format("Failed to convert to type {0}, had type {1}", typeof(T).Name, value.GetType().Name), exc);
			}
			
			PostRead();

			return converted;
		}

        /// <summary>
        /// Pushes UnionArray instead of Array when opened directly inside a union, so PostRead can
        /// close it after two elements; returns 1 if items follow, 0 if the array was empty and
        /// already closed.
        /// </summary>
        public long ReadArrayStart()
		{
			PreRead ();
			ValidateToken (JsonToken.StartArray);

			if (CurrentContextState () == SerializationState.Union) {
				PushContext (SerializationState.UnionArray);
			} else {
				PushContext (SerializationState.Array);
			}
			return ReadArrayNext();
        }

		/// <summary>
		/// On the closing bracket it consumes it, pops the array context and counts the array in
		/// its parent, returning 0; otherwise returns 1 and consumes nothing.
		/// </summary>
		public long ReadArrayNext()
		{
			if (PeekToken == JsonToken.EndArray) {
				PreRead ();
				PopContext ();
				PostRead ();
				return 0;
			}

			return 1;
        }

		public bool ReadBoolean()
		{
			return ReadCurrentValue<bool> ();
        }

		/// <summary>
		/// Bytes travel as base64 strings, matching JsonEncoder.WriteBytes.
		/// </summary>
		public byte[] ReadBytes()
		{
			string asString = ReadString ();
			return Convert.FromBase64String (asString);
        }

		public double ReadDouble()
		{
			return ReadCurrentNumber<double> ();
        }

		/// <summary>
		/// Enums are read as their integer value, as JsonEncoder writes them.
		/// </summary>
		public int ReadEnum()
		{
			return ReadCurrentNumber<int>();
        }

        /// <summary>
        /// With tags, field names are JSON property names, read and checked here; without tags
        /// nothing is read and null comes back. With beautified names the name is still consumed,
        /// but null is returned.
        /// </summary>
        public string ReadField()
        {
            if (m_options.UseTags)
			{
				string fieldName = ReadString ();
				ValidateToken(JsonToken.PropertyName);
                if (!m_options.BeautifyNames)
                    return fieldName;
            }
            return null;
        }

		public void ReadFixed (byte[] buffer)
		{
			ReadFixed(buffer, 0, buffer.Length);
        }

		/// <summary>
		/// The string's UTF-8 bytes are copied in up to length; extra bytes are dropped and a
		/// shorter string leaves the rest of the range untouched.
		/// </summary>
		public void ReadFixed (byte[] buffer, int start, int length)
		{
			string asString = ReadString ();
			byte[] bytes = Encoding.UTF8.GetBytes (asString);
			Array.Copy (bytes, 0, buffer, start, Math.Min (bytes.Length, length));
        }

		public float ReadFloat()
		{
			return ReadCurrentNumber<float> ();
        }

		public int ReadInt()
		{
			return ReadCurrentNumber<int>();
        }

		public long ReadLong()
		{
			return ReadCurrentNumber<long>();
        }

		/// <summary>
		/// Object counterpart of ReadArrayStart, pushing UnionMap inside a union and Map otherwise.
		/// </summary>
		public long ReadMapStart()
		{
			PreRead ();
			ValidateToken (JsonToken.StartObject);

			if (CurrentContextState () == SerializationState.Union) {
				PushContext (SerializationState.UnionMap);
			} else {
				PushContext (SerializationState.Map);
			}
			return ReadMapNext();
		}

		/// <summary>
		/// Returns 0 after consuming the closing brace and counting the object in its parent, 1
		/// while entries remain.
		/// </summary>
		public long ReadMapNext()
		{
			if (PeekToken == JsonToken.EndObject) {
				PreRead ();
				PopContext ();
				PostRead();
				return 0;
			}

			return 1;
        }

		/// <summary>
		/// Consumes and counts one token whatever its type.
		/// </summary>
		public void ReadNull()
		{
			PreRead ();
			PostRead ();
        }

		/// <summary>
		/// Without tags, a record of one field (or none) has no surrounding array, so only a
		/// context is pushed and no token is read; its single value follows bare.
		/// </summary>
		public void ReadRecordStart(int fields)
		{
			if (m_options.UseTags) {
				ReadMapStart();
			} else {
				if (fields > 1) {
					ReadArrayStart();
				} else {
					// skip a section and pretend we got the single argument without wrapping it in an array
					PushContext(SerializationState.Array);
				}
			}
        }

		/// <summary>
		/// A count above 1 means an array was opened and its closing bracket is read; otherwise the
		/// bare-value context is dropped and the record counted in its parent.
		/// </summary>
		public void ReadRecordEnd()
		{
			if (m_options.UseTags) {
				ReadMapNext();
			} else {
				if (CurrentElementCount() > 1) {
					ReadArrayNext();
				} else {
					// if we don't provide tag data, there is no container Array or Map, so it just
					// has to pop it's single element Array that our TRuC is poping
					PopContext ();
					PostRead();
				}
			}
		}

		public string ReadString()
		{
			return ReadCurrentValue<string>();
        }

		// schemaless readers don't throw UnresovledUnionException when trying to decode a Union
		// https://issues.apache.org/jira/browse/SPARK-4710
		// http://stackoverflow.com/questions/21310629/how-can-i-use-the-union-type-in-avro
		// To deal with this, we just roll our own union handling we'll use our own
		// header to encode the type name
		public void ReadUnionIndexList(IList<Schema> unionSchemas)
		{
			if (m_options.UseTags) {
				m_upcomingUnionSchemas = unionSchemas;
			}
		}

		public int ReadUnionIndex()
		{
			// Tagged form {"SchemaName": value}: the name is matched against the schemas from
			// ReadUnionIndexList and its position returned; an unknown name throws, listing the
			// candidates.
			if (m_options.UseTags) {
				PushContext (SerializationState.Union);
				ReadMapStart ();
				string schemaName = ReadString ();

				// Cleared before searching so each list serves exactly one union.
				IList<Schema> search = m_upcomingUnionSchemas;
				m_upcomingUnionSchemas = null;
				for (int i = 0; i < search.Count; i++) {
					if (schemaName == search [i].Name) {
						return i;
					}
				}

				throw new Exception(string.Format("Could not find Union type [{0}] in schema list [{1}]", schemaName, string.Join(", ", search.Select (s => s.Name).ToArray())));
			}

			// Untagged form [index, value]: the index is the array's first element, and the value
			// read next closes the array.
			PushContext (SerializationState.Union);
			ReadArrayStart ();
			return ReadInt ();
		}

		/// <summary>
		/// Skipping reads and discards, so tokens and context counts advance exactly as a read
		/// would.
		/// </summary>
		public void SkipBoolean()
		{
			ReadBoolean ();
        }

		public void SkipBytes()
		{
			ReadBytes ();
		}

		public void SkipDouble()
		{
			ReadDouble ();
        }

		public void SkipEnum()
		{
			ReadEnum ();
        }

		/// <summary>
		/// len is ignored because fixed data is a single string token of any length.
		/// </summary>
		public void SkipFixed(int len)
		{
			SkipString ();
        }

		public void SkipFloat()
		{
			ReadFloat ();
        }

		public void SkipInt()
		{
			ReadInt ();
        }

		public void SkipLong()
		{
			ReadLong();
        }

		public void SkipNull()
		{
			ReadNull ();
        }

		public void SkipRecordStart(int fields)
		{
			ReadRecordStart (fields);
        }

		public void SkipRecordEnd()
		{
			ReadRecordEnd ();
        }

		public void SkipString()
		{
			ReadString ();
		}

		public void SkipUnionIndex()
		{
			ReadUnionIndex ();
		}
    }
}
