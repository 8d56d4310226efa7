using System;
using System.Collections;
using DataUnits;

namespace SQLParser
{
	/// <summary>
	/// Turns a SQL statement's bytes into a queue of typed tokens. Each byte is read as one
	/// single-byte character.
	/// </summary>
	public class Scanner
	{
		private byte[] m_SQL;

		public Scanner (DBChar sql_stmt)
		{
			// An empty statement is rejected here, so Scan always has at least one byte to read.
			if (sql_stmt.Length == 0)
			{
				throw new SQLParserException("Parse string length is 0", 0);
			}

			m_SQL = sql_stmt.Bytes;
		}

		public TokenQueueWrapper Scan()
		{
			// Create tokenqueue for tokens list
			Queue token_queue = new Queue();

			// Not done with parsing yet
			int index = 0;
			while (index < m_SQL.Length)
			{
				int num_matched = this._addNextTokenToQueue(token_queue, index);

				// A result of 0 also fails here. Whitespace followed by an unmatched byte returns
				// -1 + 1, so the error is reported at the start of that whitespace.
				if (num_matched <= 0)
				{
					throw new SQLParserException("Unexpected character", index);
				}

				index += num_matched;
			}

			return new TokenQueueWrapper(token_queue);
		}


		/// <summary>
		/// Enqueues at most one token starting at pos and returns the bytes consumed, leading
		/// whitespace included. -1 means no token rule matched.
		/// </summary>
		private int _addNextTokenToQueue (Queue token_queue, int pos)
		{
			// check for end of array
			if (pos >= m_SQL.Length)
			{
				return 0;
			}

			// check for whitespace, this ignores whitespace
			if (m_SQL[pos] == ' ' || m_SQL[pos] == '\t' || m_SQL[pos] == '\r' || m_SQL[pos] == '\n')
			{
				// index over whitespace (assuming there is only 1 space)
				pos++;

				// call function recursively incase more than one space
				return this._addNextTokenToQueue(token_queue, pos) + 1;
			}


			// check for string start
			if (m_SQL[pos] == '\'')
			{
				// track end of string
				int end = pos + 1;

				// keep track of anything special
				int num_single_quotes = 0;

				// Doubled quotes stay in the raw span and are counted, so _createStringToken can
				// drop one of each pair. For 'a''b' the span is a''b with one pair. With no
				// closing quote the loop ends and the quote falls through to the -1 result.
				for (; end < m_SQL.Length; end++)
				{
					// check for end quote
					if (m_SQL[end] == '\'')
					{
						// increment over this quote
						end++;

						// make sure we don't run out of SQL
						if (end == m_SQL.Length)
						{
							// The length end - pos - 2 leaves out both enclosing quotes.
							token_queue.Enqueue(this._createStringToken(m_SQL, pos + 1, end - pos - 2, num_single_quotes));
							return end - pos;
						}


						// use doubled quotes for a quote in string
						if (m_SQL[end] == '\'')
						{
							num_single_quotes++;
						}
						else
						{
							// store token
							token_queue.Enqueue(this._createStringToken(m_SQL, pos + 1, end - pos - 2, num_single_quotes));
							return end - pos;
						}						
					}
				}
			}
			


			// check for a number string
			if (this._isNumber(m_SQL[pos]))
			{
				// get to end pos
				int end = pos + 1;

				// check for end
				if (end == m_SQL.Length)
				{
					token_queue.Enqueue(this._createToken(ScannerTokens.INT, m_SQL, pos, end - pos));
					return end - pos;
				}

				// walk to end of stream
				while(end < m_SQL.Length && this._isNumber(m_SQL[end]))
				{
					end++;
				}

				// create number string
				token_queue.Enqueue(this._createToken(ScannerTokens.INT, m_SQL, pos, end - pos));

				// Only digits are taken, so 12ab yields INT 12 followed by SYMBOL AB.
				return end - pos;
			}



			// check for a symbol
			if (this._isSymbol(m_SQL[pos]))
			{
				// A symbol can only start with a letter or underscore here, since digits were
				// taken above. Later bytes may be digits.
				int end = pos + 1;

				// walk to end of symbol string
				while (end != m_SQL.Length && this._isSymbol(m_SQL[end]))
				{
					end++;
				}

				// _createToken upper-cases SYMBOL tokens, so select and SELECT scan alike. Strings
				// keep their case.
				token_queue.Enqueue(this._createToken(ScannerTokens.SYMBOL, m_SQL, pos, end - pos));
				return end - pos;
			}


			// check for single character tokens
			switch ((char)m_SQL[pos])
			{
				case '(': 
					token_queue.Enqueue(this._createToken(ScannerTokens.LEFT_PAREN, m_SQL, pos, 1));
					return 1;

				case ')':
					token_queue.Enqueue(this._createToken(ScannerTokens.RIGHT_PAREN, m_SQL, pos, 1));
					return 1;

				case '=':
					token_queue.Enqueue(this._createToken(ScannerTokens.EQUAL_SIGN, m_SQL, pos, 1));
					return 1;

				case '>':
					token_queue.Enqueue(this._createToken(ScannerTokens.GREATER_SIGN, m_SQL, pos, 1));
					return 1;

				case '<':
					token_queue.Enqueue(this._createToken(ScannerTokens.LESS_SIGN, m_SQL, pos, 1));
					return 1;

				case ',':
					token_queue.Enqueue(this._createToken(ScannerTokens.COMMA, m_SQL, pos, 1));
					return 1;

				case '!':
					token_queue.Enqueue(this._createToken(ScannerTokens.EXCLAMATION_SIGN, m_SQL, pos, 1));
					return 1;

				case '.':
					token_queue.Enqueue(this._createToken(ScannerTokens.DOT, m_SQL, pos, 1));
					return 1;

				case '"':
					token_queue.Enqueue(this._createToken(ScannerTokens.DOUBLE_QUOTE, m_SQL, pos, 1));
					return 1;

				case '%':
					token_queue.Enqueue(this._createToken(ScannerTokens.PERCENT_SIGN, m_SQL, pos, 1));
					return 1;

				case '+':
					token_queue.Enqueue(this._createToken(ScannerTokens.PLUS_SIGN, m_SQL, pos, 1));
					return 1;

				case '-':
					token_queue.Enqueue(this._createToken(ScannerTokens.MINUS_SIGN, m_SQL, pos, 1));
					return 1;

				case '/':
					token_queue.Enqueue(this._createToken(ScannerTokens.DIVIDE_SIGN, m_SQL, pos, 1));
					return 1;

				case '*':
					token_queue.Enqueue(this._createToken(ScannerTokens.MULTIPLY_SIGN, m_SQL, pos, 1));
					return 1;
			}

			// An unterminated quote also ends here, because no case matches it.
			return -1;
		}


		private bool _isSymbol (byte n)
		{
			return ( this._isLetter(n) || this._isNumber(n) || n == '_');
		}


		private bool _isNumber (byte n)
		{
			return (n >= '0' && n <= '9');
		}


		private bool _isLetter(byte n)
		{
			return ( ( n >= 'A' && n <= 'Z' ) || ( n >= 'a' && n <= 'z' ));
		}


		private ScannerToken _createStringToken(byte[] source, int offset, int length, int num_quotes)
		{
			if (num_quotes == 0)
			{
				return this._createToken(ScannerTokens.STRING, source, offset, length);
			}

			// Each pair adds one byte too many: the 4 raw bytes a''b with 1 pair give the 3 bytes
			// a'b.
			byte[] temp_byte_array = new byte[length - num_quotes];

			unsafe
			{
				fixed (byte *p_source = &source[0])
				{
					fixed (byte *p_dest = &temp_byte_array[0])
					{
						byte *p = p_source;
						byte *p2 = p_dest;

						p += offset;

						for (int i = 0; i < (length - num_quotes); i++)
						{
							// don't add extra quote
							if (*p == '\'')
							{
								// Skipping the first quote of a pair means the second one is
								// copied just below.
								p++;
							}

							*p2 = *p;
							p2++;
							p++;
						}
					}
				}
			}

	
			return this._createToken(ScannerTokens.STRING, temp_byte_array, 0, temp_byte_array.Length);
		}

		private ScannerToken _createToken(ScannerTokens type, byte[] source, int offset, int length)
		{
			// The unsafe copy below does no bounds checking of its own, so the range is checked
			// here.
			if (offset + length > source.Length)
			{
				throw new Exception("Can not create token.");
			}

			
			ScannerToken token = new ScannerToken();

			// copy type
			token.Type = type;
			token.Bytes = new byte[length];

			// Needed because &token.Bytes[0] throws on an empty array, as happens for the string
			// ''.
			if (length == 0)
			{
				return token;
			}


			// move raw data into byte array
			unsafe
			{
				fixed (byte *p_source = &source[0])
				{
					fixed (byte *p_dest = &token.Bytes[0])
					{
						byte *p = p_source;
						byte *p2 = p_dest;

						// fast forward to start of data
						p += offset;

						// copy
						for (int i = 0; i < length; i++)
						{
							*p2 = *p;

							// make uppercase if reserved
							// if symbol does 65->90.
							if (token.Type == ScannerTokens.SYMBOL && *p2 >= 97 && *p2 <= 122)
							{
								*p2 -= 32;
							}

							p2++;
							p++;
						}
					}
				}
			}

			return token;
		}
	}
}
