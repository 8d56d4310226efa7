/*
 * Builds a string from a byte buffer, one byte per character, stopping at the first zero byte.
 */
using System;

namespace SQLParser
{
	/// <summary>
	/// Converts byte arrays into strings.
	/// </summary>
	public class DataConverter
	{
		static public string BytesToString(byte[] b)
		{
			if (b.Length == 0)
			{
				return "";
			}

			char[] ch = new char [b.Length];
			unsafe
			{
				fixed (byte * s = b)
				{
					fixed (char * d = ch)
					{
						byte * cs = s;
						byte * cd = (byte *)d;
						byte * end = s + b.Length;
						// Reading stops at the first zero byte; characters never written stay '\0'
						// and are trimmed when the string is built below.
						while (cs < end && *cs != 0)
						{
							*cd = *cs;
							cs++;
							cd+=2;
						}
					}
				}
			}

			return new string(ch).TrimEnd('\0');
		}
	}
}
