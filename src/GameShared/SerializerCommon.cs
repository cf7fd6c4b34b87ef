/*
 * Holds the nesting state shared by the JSON encoder and decoder, plus a routine that turns
 * code-style field names into readable labels. A stack of contexts records, for each open array,
 * object or union wrapper, its kind and how many elements it has handled; subclasses push on open,
 * pop on close, and increment after each value. Queries on an empty stack report Invalid and zero,
 * so top-level values need no context.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace GameShared
{
	public abstract class SerializerCommon
	{
		/// <summary>
		/// Union marks a wrapper being opened; UnionMap and UnionArray are the object or array it
		/// became, which close after two elements.
		/// </summary>
		protected enum SerializationState
		{
			Invalid,
			Array,
			Map,
			Union,
			UnionMap,
			UnionArray
		}

		protected class SerializationContext
		{
			public SerializationState State = SerializationState.Invalid;
			public int ElementCount = 0;
			public override string ToString()
			{
				return string.Format("Context[{0} ({1})]", State, ElementCount);	
			}
		}

		protected SerializationOptions m_options;

 		/// <summary>
 		/// Only the top context is ever read or changed.
 		/// </summary>
 		protected Stack<SerializationContext> m_contextStack = new Stack<SerializationContext>();

		/// <summary>
		/// Calls are compiled out unless SERIALIZER_DEBUG is defined.
		/// </summary>
		[Conditional("SERIALIZER_DEBUG")]
		abstract protected void AddDebugMessage(string message, params object[] args);

		public string GetDebugLog()
		{
			return string.Empty;
		}

		protected void PushContext (SerializationState state)
		{
			m_contextStack.Push (new SerializationContext() { State = state } );
		}

		protected void PopContext()
		{
			SerializationContext oldContext = m_contextStack.Pop ();
		}

		protected void IncrementElementCount ()
		{
			if (!m_contextStack.Any())
			{
				return;
			}

			m_contextStack.Peek ().ElementCount++;
		}

		protected SerializationState CurrentContextState()
		{
			if (!m_contextStack.Any()) 
			{
				return SerializationState.Invalid;
			}
			return m_contextStack.Peek().State;
		}

		protected int CurrentElementCount()
		{
			if (!m_contextStack.Any())
			{
				return 0;
			}
			return m_contextStack.Peek().ElementCount;
		}

		protected string DebugCurrentState()
		{
			return string.Empty;
		}

		protected string DebugContextStack()
		{
			return string.Empty;
		}

		/// <summary>
		/// Converts ASCII lowercase only; every other char comes back unchanged.
		/// </summary>
		public static char Upperize(char a)
        {
            if(a < 'a' || a > 'z')
            {
                return a;
            }
            int diff = a - 'a';
            return (char)('A' + diff);
        }
        /// <summary>
        /// True when a lowercase ASCII letter is followed by an uppercase letter or a digit,
        /// marking a word break; false at the last position.
        /// </summary>
        public static bool ShouldAddSpaceNext(string value, int position)
        {
            if(position + 1 >= value.Length)
            {
                return false;
            }
            char a = value[position];
            char b = value[position + 1];

            return a >= 'a'
                && a <= 'z'
                &&(      (b >= 'A' && b <= 'Z')
                    ||  (b >= '0' && b <= '9') );
        }
        /// <summary>
        /// "m_maxHealth" drops "m_", capitalizes the first letter and breaks before "H", giving
        /// "Max Health"; "_hit_points" drops "_" and turns the inner underscore into a space,
        /// giving "Hit Points"; "level2" gives "Level 2".
        /// </summary>
        public static string BeautifyName(string fieldName)
        {
            int newStrSize = fieldName.Length;

            // account for leading guff
            int firstChar = 0;

            // account for any leading fluff
            int dirtySkip = 0;
            // A lowercase-letter-plus-underscore prefix is stripped only when more follows it; a
            // lone leading underscore likewise.
            if(fieldName.Length > 2 && fieldName[0] >= 'a' && fieldName[0] <= 'z' && fieldName[1] == '_')
            {
                firstChar = 2;
                newStrSize -= 2;
                dirtySkip = 2;
            }
            else if(fieldName.Length > 1 && fieldName[0] == '_')
            {
                firstChar = 1;
                newStrSize--;
                dirtySkip = 1;
            }

            // account for extra chars for the capitals
            for(int i = firstChar; i < fieldName.Length; ++i)
            {
                if(ShouldAddSpaceNext(fieldName, i))
                {
                    newStrSize++;
                }
            }

            // The computed size is an upper bound; the result is cut to the characters actually
            // written.
            char[] newStr = new char[newStrSize];
            int newStrPos = dirtySkip;

            // do the capitalization
            int dirtyPos = firstChar;
            newStrPos = 0;
            bool shouldCap = true;
            while(dirtyPos < fieldName.Length)
            {
                if(shouldCap)
                {
                    shouldCap = false;
                    newStr[newStrPos++] = Upperize(fieldName[dirtyPos]);
                }
                else if(fieldName[dirtyPos] == '_')
                {
                    // An underscore becomes a space, and the branch below capitalizes the
                    // character after it.
                    newStr[newStrPos++] = ' ';
                }
                else if(newStr[newStrPos - 1] == ' ')
                    newStr[newStrPos++] = Upperize(fieldName[dirtyPos]);
                else
                {
                    // A space is inserted at a lowercase-to-uppercase or lowercase-to-digit
                    // boundary, and the next character then goes through the capitalizing branch.
                    newStr[newStrPos++] = fieldName[dirtyPos];
                    if(ShouldAddSpaceNext(fieldName, dirtyPos))
                    {
                        newStr[newStrPos++] = ' ';
                    }
                }
                dirtyPos++;
            }

            return new string(newStr, 0, newStrPos);
        }
	}
}
