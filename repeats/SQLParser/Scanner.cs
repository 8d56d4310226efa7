using System;
using System.Runtime.InteropServices;

namespace SQLParser
{
	/// <summary>
	/// Summary description for ScannerToken.
	/// </summary>
	public struct ScannerToken
	{
		public ScannerTokens	Type;
		public byte[]			Bytes;

		// Returns the token as a string
		public override string ToString()
		{
			return DataConverter.BytesToString(this.Bytes);
		}
	}

	/// <summary>
	/// Summary description for Scanner.
	/// </summary>
	public class Scanner
	{
		private byte[]					m_SQL;

		/// <summary>
		/// Copies the first byte of each UTF-16 char, which is the low byte on little-endian
		/// platforms. Any high byte is dropped. Empty input throws.
		/// </summary>
		public Scanner(string sql_statement)
		{
			if (sql_statement.Length == 0)
			{
				throw new System.Exception("Parse string length is 0");
			}

			m_SQL = new byte[sql_statement.Length];

			unsafe
			{
				fixed (char * s = sql_statement)
				{
					fixed (byte * d = m_SQL)
					{
						byte * cs = (byte*)s;
						byte * cd = d;

						for (int i=0; i < sql_statement.Length; ++i, ++cd, cs+=2)
						{
							*cd = *cs;
						}
					}
				}
			}
		}

		/// <summary>
		/// Empty input throws, as in the string constructor.
		/// </summary>
		public Scanner(DataUnits.DBChar sql_stmt)
		{
			if (sql_stmt.Length == 0)
			{
				throw new System.Exception("Parse string length is 0");
			}

			m_SQL = sql_stmt.Bytes;
		}


		/// <summary>
		/// Scans the SQL Statement for tokens.
		/// </summary>
		public TokenQueueWrapper Scan()
		{
			System.Collections.Queue token_queue = new System.Collections.Queue();

			int i =0;
			// Every call either consumes at least one byte or throws, so the loop always advances.
			while (i < m_SQL.Length)
			{
				i += _addNextTokenToQueue(token_queue, i);
			}

			return new TokenQueueWrapper(token_queue);
		}


		/// <summary>
		/// Returns the number of bytes consumed from pos, counting any leading whitespace.
		/// </summary>
		private int _addNextTokenToQueue(System.Collections.Queue token_queue, int pos)
		{
			if (pos >= m_SQL.Length)
			{
				return 0;
			}

			// Check for whitespace
			if (m_SQL[pos] == (byte)' ' || m_SQL[pos] == (byte)'\t' || m_SQL[pos] == (byte)'\r' || m_SQL[pos] == (byte)'\n')
			{
				pos++;
				// Each whitespace byte adds 1 to the next token's consumed count, at the cost of
				// one recursion level per byte.
				return ((_addNextTokenToQueue(token_queue, pos)) + 1);
			}

			// Check for a string
			if (m_SQL[pos] == (byte)'\'')
			{
				// Inside a literal, '' stands for one quote, and num_quotes counts these pairs.
				// Example: 'it''s' is 7 bytes; the content length is 7-0-2 = 5 ("it''s") and the
				// token becomes "it's".
				int pos2 = pos+1;
				int num_quotes = 0;
				for (; pos2 < m_SQL.Length; pos2++)
				{
					if (m_SQL[pos2] == (byte)'\'')
					{
						pos2++;
						if (pos2 == m_SQL.Length)
						{
							// That was the last ' character so we'll end the string at the last ' character.
							// To do this we increment past the closing ' to make sure its caught by the 
							// num quotify, and since it was the last one we just return pos2(num of chars
							// consumed) and pos2's value has just gone past the end which is what we desire
							token_queue.Enqueue(_createStringToken(m_SQL, pos+1, pos2-pos-2, num_quotes));
							return pos2-pos;
						}
						else if (m_SQL[pos2] == (byte)'\'')
						{
							// its an apostrophe, so continue but keep track of the number
							num_quotes++;
						}
						else
						{
							// pos2 is one past the closing quote; the length excludes both quotes.
							token_queue.Enqueue(_createStringToken(m_SQL, pos+1, pos2-pos-2, num_quotes));
							return (pos2-pos);
						}
					}
				}

				throw new SQLParserException("Unterminated string.", pos);
			}

			
			// Check for a number literal
			if (_isNumber(m_SQL[pos]))
			{
				// Digits only. Signs and decimal points come out as separate MINUS_SIGN or DOT
				// tokens.
				int pos2;

				// Check if its one character.
				if ((pos2 = pos+1) == m_SQL.Length)
				{
					token_queue.Enqueue(_createToken(ScannerTokens.INT, m_SQL, pos, pos2-pos));
					return (pos2 - pos);
				}

				while (_isNumber(m_SQL[pos2]))
				{
					if (++pos2 == m_SQL.Length)
					{
						break;
					}
				}

				token_queue.Enqueue(_createToken(ScannerTokens.INT, m_SQL, pos, pos2-pos));
				return (pos2 - pos);
			}

			// Check for symbol literal
			if (_isSymbol(m_SQL[pos]))
			{
				int pos2;

				// Check if its one character.
				if ((pos2 = pos+1) == m_SQL.Length)
				{
					token_queue.Enqueue(_createToken(ScannerTokens.SYMBOL, m_SQL, pos, pos2-pos));
					return (pos2 - pos);
				}

				while (_isSymbol(m_SQL[pos2]))
				{
					if (++pos2 == m_SQL.Length)
					{
						break;
					}
				}

				token_queue.Enqueue(_createToken(ScannerTokens.SYMBOL, m_SQL, pos, pos2-pos));
				return (pos2 - pos);
			}


			// Else we failed. What we check now are the low-level delimiters
			switch (m_SQL[pos])
			{
				case (byte)'(':
					token_queue.Enqueue(_createToken(ScannerTokens.LEFT_PAREN, m_SQL, pos, 1));
					return 1;

				case (byte)')':
					token_queue.Enqueue(_createToken(ScannerTokens.RIGHT_PAREN, m_SQL, pos, 1));
					return 1;

				case (byte)'=':
					token_queue.Enqueue(_createToken(ScannerTokens.EQUAL_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'>':
					token_queue.Enqueue(_createToken(ScannerTokens.GREATER_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'<':
					token_queue.Enqueue(_createToken(ScannerTokens.LESS_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)',':
					token_queue.Enqueue(_createToken(ScannerTokens.COMMA, m_SQL, pos, 1));
					return 1;

				case (byte)'!':
					token_queue.Enqueue(_createToken(ScannerTokens.EXCLAMATION_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'.':
					token_queue.Enqueue(_createToken(ScannerTokens.DOT, m_SQL, pos, 1));
					return 1;

				case (byte)'\"':
					token_queue.Enqueue(_createToken(ScannerTokens.DOUBLE_QUOTE, m_SQL, pos, 1));
					return 1;

				case (byte)'%':
					token_queue.Enqueue(_createToken(ScannerTokens.PERCENT_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'+':
					token_queue.Enqueue(_createToken(ScannerTokens.PLUS_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'-':
					token_queue.Enqueue(_createToken(ScannerTokens.MINUS_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'/':
					token_queue.Enqueue(_createToken(ScannerTokens.DIVIDE_SIGN, m_SQL, pos, 1));
					return 1;

				case (byte)'*':
					token_queue.Enqueue(_createToken(ScannerTokens.MULTIPLY_SIGN, m_SQL, pos, 1));
					return 1;
			}


			throw new SQLParserException("Unexpected character.", pos);
		}


		private bool _isSymbol(byte n)
		{
			if (!_isLetter(n) && (!_isNumber(n)) && n != '_')
			{
				return false;
			}

			return true;
		}


		private bool _isNumber(byte n)
		{
			if (n < '0' || n > '9')
			{
				return false;
			}

			return true;
		}


		private bool _isLetter(byte n)
		{
			if (n < 'A' || n > 'Z')
			{
				if (n < 'a' || n > 'z')
				{
					return false;
				}
			}

			return true;
		}


		private ScannerToken _createStringToken(byte[] source, int offset, int length, int num_quotes)
		{
			if (num_quotes == 0)
			{
				return _createToken(ScannerTokens.STRING, source, offset, length);
			}

			byte[] bytes = new byte[length-num_quotes];
			unsafe
			{
				fixed (byte * s = source)
				{
					fixed (byte * d = bytes)
					{
						byte * cs = s;
						byte * cd = d;
						cs += offset;
						for (int i=0; i < length-num_quotes; ++i, ++cd, ++cs)
						{
							// On the first quote of a pair, step past it and copy the second.
							if (*cs == 0x27)
							{
								cs++;
							}
							*cd = *cs;
						}
					}
				}
			}

			return _createToken(ScannerTokens.STRING, bytes, 0, bytes.Length);
		}


		private ScannerToken _createToken(ScannerTokens type, byte[] source, int offset, int length)
		{
			if (offset+length > source.Length)
			{
				throw new System.Exception("Can not create token.");
			}

			ScannerToken t = new ScannerToken();
			t.Type = type;
			t.Bytes = new byte[length];
			unsafe
			{
				fixed (byte * s = source)
				{
					fixed (byte * d = t.Bytes)
					{
						byte * cs = s;
						byte * cd = d;
						cs += offset;
						for (int i=0; i < length; ++i, ++cd, ++cs)
						{
							*cd = *cs;
							// SYMBOL tokens are upper-cased by moving ASCII a-z down by 32.
							if (t.Type == ScannerTokens.SYMBOL &&
								*cd >= 'a' && *cd <= 'z')
							{
								*cd -= 32;
							}
						}
					}
				}
			}

			return t;
		}
	}
}
