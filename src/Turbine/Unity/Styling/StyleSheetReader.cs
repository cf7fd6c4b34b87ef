/*
 * Splits CSS-like style sheet text from a TextReader into tokens, one per call. Read asks
 * ReadInternal for tokens until one is not in IgnoredTokenTypes. ReadInternal peeks one character
 * and hands off to a Read* routine, and every character those routines take goes through ReadChar,
 * which appends it to valueAccumulator and advances the position. ReadToken or
 * ReadIdentifierOrNumber then copies that text to RawValue and runs a Parse* method into Value,
 * storing any thrown exception in Value instead of letting it escape. ReadRawDefinitionValue
 * instead joins the raw text of several tokens into one value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Guard = Turbine.Guard;

namespace Turbine.Unity.Styling
{
	public class StyleSheetReader : DisposableObject
	{
		/// <summary>
		/// Token types that Read skips over, only Comment by default. The set is mutable, so a
		/// caller can add Whitespace to drop it too; None is never skipped, since Read stops on it.
		/// </summary>
		public HashSet<StyleSheetTokenType> IgnoredTokenTypes { get; } = new HashSet<StyleSheetTokenType>()
		{
			StyleSheetTokenType.Comment,
		};

		/// <summary>
		/// One-based: lineNumber starts at 1 and ReadNewline adds one per line break, counting
		/// "\r\n" once.
		/// </summary>
		public int CurrentLine => this.lineNumber;

		/// <summary>
		/// Zero-based count of characters consumed since the last line break; ReadNewline moves
		/// lineStartPosition to the current position, so the first character of a line is column 0.
		/// </summary>
		public int CurrentColumn => this.currentPosition - this.lineStartPosition;

		public StyleSheetTokenType TokenType { get; private set; }

		public string RawValue { get; private set; }

		public object Value { get; private set; }

		public Type ValueType => this.Value?.GetType();

		/// <summary>
		/// False when Value holds a StyleTokenException, which ReadToken and ReadIdentifierOrNumber
		/// store for text that could not be read or parsed; the token type is still returned in
		/// that case.
		/// </summary>
		public bool IsValidToken => !(this.Value is StyleTokenException);

		/// <summary>
		/// Set by ReadChar once the underlying reader returns -1; it is never reset.
		/// </summary>
		public bool IsEndOfStream { get; private set; }

		/// <summary>
		/// Wraps the text in a StringReader.
		/// </summary>
		public StyleSheetReader(string text)
			: this(new StringReader(text))
		{
		}

		public StyleSheetReader(TextReader reader)
		{
			Guard.Argument.IsNotNull(reader, "reader");

			this.reader = reader;
		}

		/// <summary>
		/// Returns None at the end of input, and in that case RawValue and Value are left from the
		/// previous token.
		/// </summary>
		public StyleSheetTokenType Read()
		{
			do
			{
				this.TokenType = this.ReadInternal();
			}
			while (this.TokenType != StyleSheetTokenType.None && this.IgnoredTokenTypes.Contains(this.TokenType));

			return this.TokenType;
		}

		/// <summary>
		/// The matching token is left as the current token, tokens before it are discarded, and
		/// None is returned if the input ends first.
		/// </summary>
		public StyleSheetTokenType ReadTo(StyleSheetTokenType desiredToken)
		{
			do
			{
				this.TokenType = this.Read();
			}
			while (this.TokenType != StyleSheetTokenType.None && this.TokenType != desiredToken);

			return this.TokenType;
		}

		/// <summary>
		/// Joins the raw text of tokens, whitespace included, up to but not including the next ';',
		/// '}' or end of input, e.g. " red" for the input " red;". Comments between tokens are
		/// dropped, a '/' that does not open a comment is kept, and the terminator is left unread.
		/// </summary>
		public StyleSheetTokenType ReadRawDefinitionValue()
		{
			// Loads the first token so its RawValue can be appended at the top of the loop.
			this.Read();
			this.rawValueAccumulator.Length = 0;
			while (!this.IsEndOfStream)
			{
				this.rawValueAccumulator.Append(this.RawValue);

				int next = this.PeekChar();
				if (this.IsCommentStart((char)next))
				{
					// ReadComment collects into valueAccumulator, so it is cleared first; on
					// failure whatever ReadComment consumed, such as the '/' of "a/b", is kept in
					// the value.
					this.ClearAccumulatedValue();
					if (!this.ReadComment())
						this.rawValueAccumulator.Append(this.valueAccumulator.ToString());
					next = this.PeekChar();
				}

				// Peeking rather than reading leaves the ';' or '}' for the caller's next Read.
				if (next == -1 || next == ';' || next == '}')
					break;

				this.Read();
			}

			this.TokenType = StyleSheetTokenType.RawDefinitionValue;
			this.RawValue = this.rawValueAccumulator.ToString();
			this.Value = this.RawValue;

			// Emptied so the next call starts clean; RawValue already holds the joined text.
			this.rawValueAccumulator.Length = 0;

			return this.TokenType;
		}

		/// <summary>
		/// Picks a token by its first character without consuming it. The order of checks matters,
		/// since '-' starts both identifiers and numbers and is tried as an identifier first.
		/// </summary>
		protected StyleSheetTokenType ReadInternal()
		{
			int next = this.PeekChar();
			if (next == -1)
				return StyleSheetTokenType.None;

			char c = (char)next;

			if (this.IsWhitespaceStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.Whitespace, this.ReadWhitespace);
			}
			else if (this.IsCommentStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.Comment, this.ReadComment, this.ParseComment);
			}
			else if (this.IsIdentifierStart(c))
			{
				// Handles a leading '-' followed by digits as a Number; when it returns None, the
				// checks below still run against the same first character c.
				StyleSheetTokenType tokenType = this.ReadIdentifierOrNumber();
				if (tokenType != StyleSheetTokenType.None)
				{
					return tokenType;
				}
			}

			if (this.IsAtKeywordStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.AtKeyword, this.ReadAtKeyword, this.ParseAtKeyword);
			}
			else if (this.IsHashStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.Hash, this.ReadHash, this.ParseHash);
			}
			else if (this.IsStringStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.String, this.ReadString, this.ParseString);
			}
			else if (this.IsNumberStart(c))
			{
				return this.ReadToken(StyleSheetTokenType.Number, this.ReadNumber, this.ParseNumber);
			}
			else if (this.IsMatchOperatorStart(c))
			{
				// No parser is given, so Value is the raw text such as "~=", and a '*' or '|'
				// without '=' becomes a one-character Delimiter through ReadToken.
				return this.ReadToken(StyleSheetTokenType.MatchOperator, this.ReadMatchOperator, null);
			}
			else
			{
				switch (c)
				{
					case ',':
						return this.SetToken(StyleSheetTokenType.Comma, c);
					case ':':
						return this.SetToken(StyleSheetTokenType.Colon, c);
					case ';':
						return this.SetToken(StyleSheetTokenType.SemiColon, c);
					case '{':
						return this.SetToken(StyleSheetTokenType.CurlyBracketOpen, c);
					case '}':
						return this.SetToken(StyleSheetTokenType.CurlyBracketClose, c);
					case '(':
						return this.SetToken(StyleSheetTokenType.ParenthesisOpen, c);
					case ')':
						return this.SetToken(StyleSheetTokenType.ParenthesisClose, c);
					case '[':
						return this.SetToken(StyleSheetTokenType.SquareBracketOpen, c);
					case ']':
						return this.SetToken(StyleSheetTokenType.SquareBracketClose, c);
					// Characters with no token type of their own, such as '>' or '=', become
					// one-character Delimiter tokens.
					default:
						return this.SetToken(StyleSheetTokenType.Delimiter, c);
				}
			}
		}

		/// <summary>
		/// Sets all three token properties to the single character; consumeCharacter is false when
		/// a Read* routine has already taken that character, so it is not read twice.
		/// </summary>
		private StyleSheetTokenType SetToken(StyleSheetTokenType tokenType, char current, bool consumeCharacter = true)
		{
			if (consumeCharacter)
				this.ReadChar();

			this.TokenType = tokenType;
			this.RawValue = current.ToString();
			this.Value = current.ToString();

			return this.TokenType;
		}

		protected StyleSheetTokenType ReadToken(StyleSheetTokenType type, Func<bool> reader, Func<string, object> valueParser = null)
		{
			this.ClearAccumulatedValue();

			if (reader())
			{
				this.RawValue = this.valueAccumulator.ToString();
				try
				{
					this.Value = valueParser != null ? valueParser(this.RawValue) : this.RawValue;
				}
				catch (Exception exception)
				{
					this.Value = exception;
				}
			}
			else
			{
				this.RawValue = this.valueAccumulator.ToString();

				if(this.RawValue.Length > 1)
				{
					this.Value = new StyleTokenException(this.RawValue, string.Format(
						"Failed to parse \"{0}\".", type), null);
				}
				else
				{
					return this.SetToken(StyleSheetTokenType.Delimiter, this.RawValue[0], false);
				}
			}

			return type;
		}

		/// <summary>
		/// Reads an identifier, or a negative number when the text after '-' is not an identifier
		/// start, e.g. "-webkit" is an Identifier and "-2.5" a Number of -2.5. Returns None when no
		/// identifier is read and there was no leading '-'.
		/// </summary>
		protected StyleSheetTokenType ReadIdentifierOrNumber()
		{
			this.ClearAccumulatedValue();

			// Peeked before ReadIdentifier, which consumes the '-' even when it then fails.
			bool hasNegativeSign = this.PeekChar() == '-';

			bool readIdentifier = this.ReadIdentifier();

			if (readIdentifier)
			{
				this.TokenType = StyleSheetTokenType.Identifier;
				this.RawValue = this.valueAccumulator.ToString();

				try
				{
					this.Value = this.ParseIdentifier(this.RawValue);
				}
				catch (Exception exception)
				{
					this.Value = exception;
				}

				return this.TokenType;
			}
			else if (!readIdentifier & hasNegativeSign)
			{
				// The '-' is already in valueAccumulator, so ReadNumber starts at the character
				// after it and the raw text still includes the sign.
				readIdentifier = this.ReadNumber(hasNegativeSign);
				this.RawValue = this.valueAccumulator.ToString();

				if (readIdentifier)
				{
					this.TokenType = StyleSheetTokenType.Number;

					try
					{
						this.Value = this.ParseNumber(this.RawValue);
					}
					catch (Exception exception)
					{
						this.Value = exception;
					}

					return this.TokenType;
				}
				else
				{
					// "-." consumes two characters and fails, giving a Number whose Value is a
					// StyleTokenException; a '-' at the end of input, where nothing more is
					// appended, becomes a Delimiter.
					if(this.RawValue.Length > 1)
					{
						this.Value = new StyleTokenException(this.RawValue, string.Format(
							"Failed to parse \"{0}\".", StyleSheetTokenType.Number), null);
						this.TokenType = StyleSheetTokenType.Number;
						return this.TokenType;
					}
					else
					{
						return this.SetToken(StyleSheetTokenType.Delimiter, this.RawValue[0], false);
					}
				}
			}

			return StyleSheetTokenType.None;
		}

		/// <summary>
		/// pendingChar holds a character given back by ReadNumber and takes precedence over the
		/// reader; -1 means end of input.
		/// </summary>
		protected int PeekChar() => this.pendingChar ?? this.reader.Peek();

		protected bool IsNextChar(char expected)
		{
			int next = this.PeekChar();
			if (next == -1)
				return false;

			return expected == next;
		}

		protected bool IsNextChar(Func<char, bool> predicate)
		{
			int next = this.PeekChar();
			if (next == -1)
				return false;

			return predicate((char)next);
		}

		/// <summary>
		/// Takes pendingChar first, then the reader, appends the character to valueAccumulator and
		/// advances currentPosition. At end of input it returns '\0', appends nothing and sets
		/// IsEndOfStream.
		/// </summary>
		protected char ReadChar()
		{
			int c = this.pendingChar ?? this.reader.Read();
			this.pendingChar = null;
			if (c == -1)
			{
				this.IsEndOfStream = true;
				return '\0';
			}

			this.currentPosition++;
			this.valueAccumulator.Append((char)c);

			return (char)c;
		}

		protected bool Consume(char expected)
		{
			if (this.IsNextChar(expected))
			{
				this.ReadChar();
				return true;
			}

			return false;
		}

		protected bool Consume(string expected)
		{
			for (var i = 0; i < expected.Length; i++)
			{
				if (!this.Consume(expected[i]))
					return false;
			}

			return true;
		}

		protected bool Consume(Func<char, bool> predicate)
		{
			if (this.IsNextChar(predicate))
			{
				this.ReadChar();
				return true;
			}

			return false;
		}

		protected void ClearAccumulatedValue() => this.valueAccumulator.Length = 0;

		protected bool IsNewlineStart(char c)
		{
			switch (c)
			{
				case '\r':
				case '\n':
				case '\f':
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Consumes one line break and advances the line count; "\r\n" counts as a single line
		/// break.
		/// </summary>
		protected bool ReadNewline()
		{
			char c = this.ReadChar();
			if (this.IsEndOfStream)
				return false;

			switch (c)
			{
				case '\r':
					this.Consume('\n');
					break;
				case '\n':
				case '\f':
					break;
				default:
					return false;
			}

			this.lineNumber++;
			this.lineStartPosition = this.currentPosition;
			return true;
		}

		protected bool IsWhitespaceStart(char c)
		{
			return this.IsNewlineStart(c) || c == ' ' || c == '\t';
		}

		protected bool ReadWhitespace()
		{
			return this.ReadWhitespace(false);
		}

		/// <summary>
		/// Consumes any run of spaces, tabs and line breaks. Returns false when a line break cannot
		/// be read, or when oneOrMore is true and nothing was read; ReadInternal uses the overload
		/// that passes false.
		/// </summary>
		protected bool ReadWhitespace(bool oneOrMore)
		{
			int next = this.PeekChar();

			bool isEnded = false;
			bool whitespaceRead = false;
			while (!isEnded)
			{
				if (next == -1)
					break;

				if (next == '\t' || next == ' ')
				{
					whitespaceRead = true;

					this.ReadChar();

					next = this.PeekChar();
				}
				else if (this.IsNewlineStart((char)next))
				{
					if (!this.ReadNewline())
						return false;

					whitespaceRead = true;
					next = this.PeekChar();
				}
				else
				{
					isEnded = true;
				}
			}

			return !oneOrMore || whitespaceRead;
		}

		protected bool IsCommentStart(char c) => c == '/';

		protected bool ReadComment()
		{
			if (!this.Consume("/*"))
				return false;

			int next;
			while (true)
			{
				next = this.PeekChar();
				if (next == -1)
					return false;

				char c = (char)next;
				if (this.IsNewlineStart(c))
				{
					this.ReadNewline();
				}
				else if (c == '*')
				{
					this.ReadChar();
					if (this.PeekChar() == '/')
						break;
				}
				else
				{
					this.ReadChar();
				}
			}

			return this.Consume('/');
		}

		protected object ParseComment(string rawValue)
		{
			return rawValue.Substring(2, rawValue.Length - 4);
		}

		protected bool IsHexDigit(char c)
		{
			return char.IsNumber(c) ||
				(c >= 'a' && c <= 'f') ||
				(c >= 'A' && c <= 'F');
		}

		protected bool IsEscapeStart(char c) => c == '\\';


		/// <summary>
		/// Consumes a backslash escape into valueAccumulator without decoding it: up to six hex
		/// digits plus one following space or tab, or else any one character. A backslash before a
		/// line break or at end of input fails.
		/// </summary>
		protected bool ReadEscape()
		{
			if (!this.Consume('\\'))
				return false;


			int next = this.PeekChar();
			if (next == -1 || this.IsNewlineStart((char)next))
				return false;

			if (this.IsHexDigit((char)next))
			{
				for (int i = 0; i < 6; i++)
				{
					next = this.PeekChar();
					if (next == -1 || !this.IsHexDigit((char)next))
						break;

					this.ReadChar();
				}

				next = this.PeekChar();
				if (next == '\t' || next == ' ')
				{
					this.ReadChar();
				}

				return true;
			}

			if (this.IsEndOfStream)
				return false;

			char escaped = this.ReadChar();
			if (this.IsEndOfStream)
				return false;

			return !this.IsNewlineStart(escaped) || char.IsDigit(escaped);
		}


		/// <summary>
		/// A leading '-' counts as an identifier start here so ReadIdentifierOrNumber can decide
		/// between identifier and negative number.
		/// </summary>
		protected bool IsIdentifierStart(char c)
		{
			return c == '-' || this.IsIdentifierFirstCharacter(c) || this.IsEscapeStart(c);
		}

		protected bool IsIdentifierFirstCharacter(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		protected bool IsIdentifierCharacter(char c)
		{
			return this.IsIdentifierFirstCharacter(c) ||
				char.IsNumber(c) ||
				c == '-';
		}

		protected bool ReadIdentifier()
		{
			this.Consume('-');

			int next = this.PeekChar();
			if (this.IsEscapeStart((char)next))
			{
				if (!this.ReadEscape())
					return false;
			}
			else if (this.IsIdentifierFirstCharacter((char)next))
			{
				this.ReadChar();
			}
			else
			{
				return false;
			}

			while (true)
			{
				next = this.PeekChar();

				char c = (char)next;
				if (this.IsEscapeStart(c))
				{
					if (!this.ReadEscape())
						return false;
				}
				else if (this.IsIdentifierCharacter(c))
				{
					this.ReadChar();
				}
				else
				{
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Decodes escapes in an identifier's raw text; a backslash before a non-digit yields that
		/// character, e.g. "a\.b" gives "a.b".
		/// </summary>
		protected object ParseIdentifier(string rawValue)
		{
			StringBuilder sb = new StringBuilder(rawValue.Length);
			for (int i = 0; i < rawValue.Length; i++)
			{
				var c = rawValue[i];
				if (c == '\\')
				{
					i++;
					if (i >= rawValue.Length)
						throw new StyleTokenException(rawValue, string.Format("Unexpected end of string while parsing escape character at position \"{0}\".", i));

					c = rawValue[i];
					switch (c)
					{
						case '\\':
							sb.Append('\\');
							break;
						case '"':
						case '\'':
						case '/':
							sb.Append(c);
							break;
						default:
							// A run of at most six ASCII digits plus one trailing space or tab
							// goes to int.TryParse, which accepts the trailing whitespace, e.g.
							// "\65 " gives char 65, 'A'; i then moves to the last character used.
							if (c >= '0' && c <= '9')
							{
								int count = i + 1;
								for (; count < rawValue.Length && count - i < 6 && rawValue[count] >= '0' && rawValue[count] <= '9'; count++) { }

								if (count < rawValue.Length)
								{
									char next = rawValue[count];
									if (next == ' ' || next == '\t')
										count++;
								}

								int unicode = 0;
								string unicodeValue = rawValue.Substring(i, count - i);
								if (!int.TryParse(unicodeValue, out unicode))
									throw new StyleTokenException(rawValue, string.Format("Invalid unicode escape \"{0}\" at position \"{1}\".", unicodeValue, i));

								sb.Append((char)unicode);
								i = count - 1;
							}
							else
							{
								sb.Append(c);
							}
							break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

		protected bool IsAtKeywordStart(char c) => c == '@';

		protected bool ReadAtKeyword()
		{
			if (!this.Consume('@'))
				return false;

			return this.ReadIdentifier();
		}

		protected string ParseAtKeyword(string rawValue) => rawValue.Substring(1);

		protected bool IsHashStart(char c) => c == '#';

		/// <summary>
		/// '#' followed by at least one identifier character or escape; unlike an identifier a
		/// digit may come first, so "#ff0000" is read whole and ParseHash gives "ff0000".
		/// </summary>
		protected bool ReadHash()
		{
			if (!this.Consume('#'))
				return false;

			bool readChars = false;
			while (true)
			{
				int next = this.PeekChar();

				if (this.IsEscapeStart((char)next))
				{
					this.ReadEscape();
					readChars = true;
				}
				else if (this.IsIdentifierCharacter((char)next))
				{
					this.ReadChar();
					readChars = true;
				}
				else
				{
					break;
				}
			}

			return readChars;
		}

		protected string ParseHash(string rawValue) => rawValue.Substring(1);

		protected bool IsStringStart(char c)
		{
			return c == '\'' || c == '"';
		}

		/// <summary>
		/// Reads from the opening quote to the matching one, taking escapes whole so an escaped
		/// quote does not end the string. A raw line break fails the token without being consumed;
		/// end of input ends it with success, and ParseString then rejects it, e.g. "'abc" becomes
		/// a String whose Value is a StyleTokenException.
		/// </summary>
		protected bool ReadString()
		{
			char quote = this.ReadChar();
			char matchingQuote = quote;
			switch (quote)
			{
				case '\'':
					break;
				case '"':
					break;
				default:
					return false;
			}

			while (true)
			{
				int next = this.PeekChar();
				if (next == -1)
					break;

				char c = (char)next;
				if (this.IsNewlineStart(c))
				{
					return false;
				}
				else if (this.IsEscapeStart(c))
				{
					this.ReadEscape();
					continue;
				}
				else if (c == matchingQuote)
				{
					this.ReadChar();
					break;
				}

				this.ReadChar();
			}

			return true;
		}

		/// <summary>
		/// Strips the quotes and decodes escapes: \b, \t, \n, \f and \r map to control characters,
		/// a backslash before a quote, '/' or backslash yields that character, digits are decoded
		/// as in ParseIdentifier, and any other escaped character throws.
		/// </summary>
		protected string ParseString(string rawValue)
		{
			StringBuilder sb = new StringBuilder(rawValue.Length);
			if (rawValue.Length < 2)
				throw new StyleTokenException(rawValue, string.Format("String value \"{0}\" missing quotes.", rawValue));

			char quote = rawValue[0];
			switch (quote)
			{
				case '"':
					break;
				case '\'':
					break;
				default:
					throw new StyleTokenException(rawValue, string.Format(
						"Invalid quote character [{0}] for string literal.", quote));
			}

			if (rawValue[rawValue.Length - 1] != quote)
				throw new StyleTokenException(rawValue, string.Format("String has mismatched start and end quotes quotes: {0}", rawValue));

			for (int i = 1; i < rawValue.Length - 1; i++)
			{
				var c = rawValue[i];
				if (c == '\\')
				{
					i++;
					if (i >= rawValue.Length)
						throw new StyleTokenException(rawValue, string.Format("Unexpected end of string while parsing escape character at position \"{0}\".", i));

					c = rawValue[i];
					switch (c)
					{
						case 'b':
							sb.Append('\b');
							break;
						case 't':
							sb.Append('\t');
							break;
						case 'n':
							sb.Append('\n');
							break;
						case 'f':
							sb.Append('\f');
							break;
						case 'r':
							sb.Append('\r');
							break;
						case '\\':
							sb.Append('\\');
							break;
						case '"':
						case '\'':
						case '/':
							sb.Append(c);
							break;
						default:
							if (c >= '0' && c <= '9')
							{
								int count = i + 1;
								for (; count < rawValue.Length && count - i < 6 && rawValue[count] >= '0' && rawValue[count] <= '9'; count++) { }

								if (count < rawValue.Length)
								{
									char next = rawValue[count];
									if (next == ' ' || next == '\t')
										count++;
								}

								int unicode = 0;
								string unicodeValue = rawValue.Substring(i, count - i);
								if (!int.TryParse(unicodeValue, out unicode))
									throw new StyleTokenException(rawValue, string.Format("Invalid unicode escape \"{0}\" at position \"{1}\".", unicodeValue, i));

								sb.Append((char)unicode);
								i = count - 1;
							}
							else
							{
								throw new StyleTokenException(rawValue, string.Format("Invalid escape character \"{0}\" at position \"{1}\".", c, i));
							}
							break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// ReadNumber still fails when no digit follows a sign or '.', so a lone '.' or '+' ends up
		/// as a Delimiter.
		/// </summary>
		protected bool IsNumberStart(char c)
		{
			switch (c)
			{
				case '+':
				case '-':
					return true;
				default:
					return char.IsDigit(c) || c == '.';
			}
		}

		protected bool ReadNumber() => this.ReadNumber(false);

		/// <summary>
		/// Consumes the first character, which must be a sign, digit or '.', then digits, an
		/// optional fraction and an optional exponent, e.g. "+1.5" or "2e-3" (0.002).
		/// </summary>
		protected bool ReadNumber(bool readNegativeSign)
		{
			char next = this.ReadChar();
			if (!this.IsNumberStart(next))
				return false;

			// When the number started with a digit, digits after a '.' are
			// optional, so "5" and "5." both succeed. When the number starts with a sign or '.',
			// at least one digit is required.
			bool startedWithDigit = char.IsDigit(next);
			bool readFraction = next == '.';

			int c = this.PeekChar();
			// A '.' right after the first character, as in "1.5" or "+.5", is taken here;
			// readFraction then keeps a second '.' from being read below.
			if (c == '.')
			{
				this.ReadChar();
				readFraction = true;
			}

			if (!this.ReadDigits(!startedWithDigit))
				return false;

			c = this.PeekChar();
			// Covers a fraction after several digits or after a sign, as in "12.5" or "+1.5"; here
			// at least one digit must follow the '.'.
			if (c == '.' && !readFraction)
			{
				this.ReadChar();
				if (!this.ReadDigits(true))
					return false;
			}

			c = this.PeekChar();
			// exponent
			if (c == 'e' || c == 'E')
			{
				char exponent = this.ReadChar();

				c = this.PeekChar();
				// An 'e' with no digit or sign after it starts a unit, as in "1.5em", so it is
				// given back for the next token.
				if (!char.IsDigit((char)c) && c != '+' && c != '-')
				{
					// Undoes ReadChar for the 'e': it leaves valueAccumulator and currentPosition,
					// and pendingChar returns it on the next PeekChar or ReadChar, so the next
					// token starts with it.
					this.valueAccumulator.Length--;
					this.currentPosition--;
					this.pendingChar = exponent;
					return true;
				}

				// sign
				if (c == '+' || c == '-')
				{
					this.ReadChar();
				}

				// "2e+" fails here and, being longer than one character, becomes a Number holding
				// a StyleTokenException.
				if (!this.ReadDigits(true))
					return false;
			}

			return true;
		}

		protected object ParseNumber(string rawValue)
		{
			double result;
			// This uses the invariant culture, so '.' is always the decimal separator.
			if (!double.TryParse(rawValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
				throw new StyleTokenException(rawValue, string.Format("Failed to parse number from \"{0}\".", rawValue));

			return result;
		}

		protected bool ReadDigits(bool oneOrMore = true)
		{
			int next = this.PeekChar();

			if (!char.IsDigit((char)next))
				return !oneOrMore;

			this.ReadChar();

			while (true)
			{
				next = this.PeekChar();
				if (!char.IsDigit((char)next))
					break;

				this.ReadChar();
			}

			return true;
		}

		protected bool IsMatchOperatorStart(char c)
		{
			return c == '~' ||
				c == '|' ||
				c == '^' ||
				c == '$' ||
				c == '*';
		}

		/// <summary>
		/// Needs one of the five operator characters followed by '='.
		/// </summary>
		protected bool ReadMatchOperator()
		{
			switch (this.ReadChar())
			{
				case '~':
				case '|':
				case '^':
				case '$':
				case '*':
					return this.Consume('=');
				default:
					return false;
			}
		}

		/// <summary>
		/// Maps each two-character operator text to a StyleMatchOperator and throws
		/// StyleTokenException for anything else.
		/// </summary>
		protected object ParseMatchOperator(string rawValue)
		{
			if (rawValue.Equals("~=")) return StyleMatchOperator.Include;
			if (rawValue.Equals("|=")) return StyleMatchOperator.Dash;
			if (rawValue.Equals("^=")) return StyleMatchOperator.Prefix;
			if (rawValue.Equals("$=")) return StyleMatchOperator.Suffix;
			if (rawValue.Equals("*=")) return StyleMatchOperator.Substring;

			throw new StyleTokenException(rawValue, string.Format("Invalid match operator \"{0}\".", rawValue));
		}

		/// <summary>
		/// Read only through PeekChar and ReadChar.
		/// </summary>
		private TextReader reader;

		/// <summary>
		/// A character read from the reader and given back, returned before the reader's next one.
		/// </summary>
		private int? pendingChar;

		private int lineNumber = 1;
		/// <summary>
		/// Count of characters consumed so far; ReadNumber's give-back decrements it.
		/// </summary>
		private int currentPosition;

		private int lineStartPosition;

		/// <summary>
		/// Text of the token being read; ReadChar appends to it, and ReadToken,
		/// ReadIdentifierOrNumber and ReadRawDefinitionValue clear it before reading.
		/// </summary>
		private StringBuilder valueAccumulator = new StringBuilder(1024);

		/// <summary>
		/// Used only by ReadRawDefinitionValue to join token texts, and emptied at the start and
		/// end of that method.
		/// </summary>
		private StringBuilder rawValueAccumulator = new StringBuilder(1024);
	}
}
