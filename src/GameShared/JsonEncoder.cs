/*
 * Writes Avro data as JSON text by implementing Avro's Encoder over a Newtonsoft JsonWriter,
 * mirroring JsonDecoder so its output reads back. Each value write ends in PostWrite, which counts
 * the value on the context stack from SerializerCommon and closes a union wrapper once it holds
 * two elements. With tags, records are indented objects keyed by field name and a union is
 * {"SchemaName": value}; without tags, records are arrays of values (one field bare) and a union
 * is [index, value]. Flush or Dispose is needed for buffered text to reach the stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Avro.IO;

namespace GameShared
{
    public class JsonEncoder : JsonCommon, Avro.IO.Encoder, IDisposable
	{
		protected JsonWriter m_writer;


		public JsonEncoder(SerializationOptions options)
		{
			m_options = options;
			m_writer = new JsonTextWriter (new StreamWriter (options.DataStream));

			if (m_options.UseTags) {
				// Only tagged output is indented.
				m_writer.Formatting = Formatting.Indented;
			}
		}

		public void Dispose()
		{
			((IDisposable)m_writer).Dispose ();
		}

		public void Flush()
		{
			m_writer.Flush ();
        }

		protected override void AddDebugMessage(string message, params object[] args)
		{
		}

		protected void PreWrite()
		{
		}

		/// <summary>
		/// Same rule as JsonDecoder.PostRead: the wrapper's second element closes it, and the
		/// recursive call counts the whole union as one element of its parent.
		/// </summary>
		protected void PostWrite()
		{
			IncrementElementCount ();

			if(CurrentContextState() == SerializationState.UnionMap && CurrentElementCount() == 2)
			{
				WriteMapEnd();
				PopContext();

				PostWrite();
			}
			else if(CurrentContextState() == SerializationState.UnionArray && CurrentElementCount() == 2)
			{
				WriteArrayEnd();
				PopContext();

				PostWrite();
			}
		}

		/// <summary>
		/// JSON needs no item counts or item markers because brackets delimit arrays and objects.
		/// </summary>
		public void SetItemCount(long value)
		{
        }

		public void StartItem()
		{
        }

		public void WriteArrayStart()
		{
			PreWrite ();
			m_writer.WriteStartArray ();
			// Inside a union wrapper the array becomes UnionArray so PostWrite closes it after the
			// index and value.
			if (CurrentContextState () == SerializationState.Union) {
				PushContext (SerializationState.UnionArray);
			} else {
				PushContext (SerializationState.Array);
			}
        }
		public void WriteArrayEnd()
		{
			// Popping before PostWrite makes the finished array count in its parent, not in
			// itself.
			PopContext ();
			m_writer.WriteEndArray ();

			PostWrite ();
		}

		public void WriteBoolean(bool value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteBytes (byte[] value)
		{
			PreWrite ();
			m_writer.WriteValue (Convert.ToBase64String (value));
			PostWrite ();
		}

		public void WriteBytes (byte[] value, int offset, int length)
		{
			PreWrite ();
			m_writer.WriteValue (Convert.ToBase64String (value, offset, length));
			PostWrite ();
		}

		public void WriteDouble(double value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteEnum(int value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteFixed (byte[] data)
		{
			WriteFixed(data, 0, data.Length);
        }

		public void WriteFixed (byte[] data, int start, int len)
		{
			// Fixed bytes go out as a UTF-8 string, which JsonDecoder.ReadFixed turns back into
			// bytes.
			string asString = Encoding.UTF8.GetString (data, start, len);
			WriteString (asString);
        }

		public void WriteFloat(float value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteInt(int value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteLong(long value)
		{
			PreWrite ();
			m_writer.WriteValue (value);
			PostWrite ();
        }

		public void WriteMapStart()
		{
			PreWrite ();
			m_writer.WriteStartObject ();

			if (CurrentContextState () == SerializationState.Union) {
				PushContext (SerializationState.UnionMap);
			} else {
				PushContext (SerializationState.Map);
			}
        }
		public void WriteMapEnd()
		{
			PopContext ();
			m_writer.WriteEndObject ();
			PostWrite ();
        }

		public void WriteNull()
		{
			PreWrite ();
			m_writer.WriteNull ();
			PostWrite ();
        }

		/// <summary>
		/// Mirrors JsonDecoder.ReadRecordStart; a single-field record gets a context but no
		/// bracket, so its value is written bare.
		/// </summary>
		public void WriteRecordStart(int fields)
		{
			if (m_options.UseTags) {
				WriteMapStart();
			} else {
				if(fields > 1)
				{
					WriteArrayStart();
				}
				else
				{
					// skip a section and pretend we got the single argument without wrapping it in an array
					PreWrite();
					PushContext(SerializationState.Array);
				}
			}
        }

		public void WriteRecordEnd()
		{
			if (m_options.UseTags) {
				WriteMapEnd();
			} else {
				// A count above 1 means a bracket was opened; otherwise only the bare-value
				// context is dropped and the record counted in its parent.
				if (CurrentElementCount() > 1) {
					WriteArrayEnd();
				} else {
					// if we don't provide tag data, there is no container Array or Map, so it just
					// has to pop it's single element Array that our TRuC is poping
					PopContext ();
					PostWrite();
				}
			}
        }

		/// <summary>
		/// Without tags field names are omitted entirely; with BeautifyNames, "m_maxHealth" is
		/// written as "Max Health".
		/// </summary>
		public void WriteField(string fieldName)
		{
            if (m_options.UseTags)
            {
                if (m_options.BeautifyNames)
                {
                    WriteString(SerializerCommon.BeautifyName(fieldName));
                }
                else
                {
                    WriteString(fieldName);
                }
            }
        }

		public void WriteString(string value)
		{
			PreWrite ();

			SerializationState state = CurrentContextState ();
			// Inside an object even positions are keys and odd ones values: a field name at count
			// 0 becomes a property name, the string after it at count 1 a value, and a map key at
			// count 2 a property name again.
			if ((state == SerializationState.Map || state == SerializationState.UnionMap) && CurrentElementCount () % 2 == 0) {
				m_writer.WritePropertyName (value);
			} else {
				m_writer.WriteValue (value);
			}

			PostWrite ();
		}

		/// <summary>
		/// Opens the tagged wrapper {"recordName": ...}; the next value written completes it and
		/// PostWrite closes the object. Untagged, nothing is written.
		/// </summary>
		public void WriteUnionType(string recordName)
		{
            if (m_options.UseTags)
			{
				PushContext (SerializationState.Union);
				WriteMapStart ();
				WriteString (recordName);
			}
        }

		/// <summary>
		/// Untagged counterpart that opens [index, ...]; the value written next closes the array.
		/// </summary>
		public void WriteUnionIndex(int value)
		{
			if (!m_options.UseTags) {
				PushContext (SerializationState.Union);
				WriteArrayStart ();
				WriteInt (value);
			}
		}
	}
}
