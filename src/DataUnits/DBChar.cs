/*
 * Stores a string as one byte per character and compares values by those bytes, treating trailing
 * zero bytes as padding. The string constructor keeps only the low 8 bits of each char and
 * ToString widens each byte back, so text round-trips only when every char is below 256. Two kinds
 * of equality coexist: Equals and GetHashCode look at the exact bytes, while ==, != and the Op
 * methods go through _compare, which ignores zero padding at the end.
 */
using System;

namespace DataUnits
{
	public class DBChar : DBDataType, IConvertible
		{
			// Constructor Methods
			public DBChar(string val)
			{
				char[] char_value = val.ToCharArray();
				m_value = new byte[char_value.Length];
				
				// The cast to byte keeps the low 8 bits, so 'A' stores 0x41, and any char whose
				// low byte is 0x41 stores the same.
				unsafe
				{
					fixed(char* first_val = char_value)
					{
						fixed(byte* first_out_val = m_value)
						{
							char* read_ptr = first_val;
							byte* write_ptr = first_out_val;
							for (int i = 0; i < m_value.Length; i++)
							{
								*write_ptr = (byte)(*read_ptr);
								write_ptr += 1;
								read_ptr += 1;
							}
						}
					}
				}
			}

			public DBChar(byte[] bytes)
			{
				// Sizes the value to the input's length before SetBytes fills it.
				m_value = new byte[bytes.Length];
				SetBytes(bytes, 0, 0, bytes.Length);
			}

			public DBChar(DBInt length)
			{
				// Starts as that many zero bytes; under _compare such a value equals an empty one.
				m_value = new byte[Convert.ToInt32(length)]; 
			}

			public static implicit operator DBChar(string val)
			{
				return new DBChar(val);
			}

			public static implicit operator string(DBChar val)
			{
				return val.ToString();
			}
			
			public void SetLength(int new_length)
			{
				// Truncates or zero-pads, keeping the leading bytes: "ABC" set to 5 becomes "ABC"
				// and two zero bytes, and set to 2 becomes "AB". A negative length throws when the
				// array is created.
				byte[] new_bytes = new byte[new_length];
				int min = new_length;
				if (min > m_value.Length)
				{
					min = m_value.Length;
				}
				Array.Copy(m_value, 0, new_bytes, 0, min);
				m_value = new_bytes;
			}

			// Accessors/Modifiers
			private string _BytesToString // little endian for now
			{
				get 
				{ 
					// Each byte widens to the char with the same code, so zero padding shows up as
					// '\0' characters in the string.
					char[] return_chars = new char[m_value.Length];
						
					unsafe
					{
						fixed(char* first_out_val = return_chars)
						{
							fixed(byte* first_val = m_value)
							{
								char* write_ptr = first_out_val;
								byte* read_ptr = first_val;
								for (int i = 0; i < m_value.Length; i++)
								{
									*write_ptr = (char)(*read_ptr);
									write_ptr += 1;
									read_ptr += 1;
								}
							}
						}
					}
					
					return new string(return_chars);
				}
			}

			// Overridden methods
			public override bool Equals(object o)
			{
				if (!(o is DBChar))
				{
					return false;
				}

				DBChar their_value = (DBChar)o;
				
				// Equals is stricter than ==: "AB" and "AB" followed by a zero byte are == but not
				// Equals, because their lengths differ.
				if (m_value.Length != their_value.Length)
				{
					return false;
				}

				for (int i = 0; i < m_value.Length; i++)
				{
					if (m_value[i] != their_value.Bytes[i])
					{
						return false;
					}
				}

				return true;
			}

			public override int GetHashCode()
			{
				// Hashing the full string, padding included, matches Equals; two values that are
				// == but padded differently can hash differently.
				return _BytesToString.GetHashCode();
			}

			public override string ToString()
			{
				return _BytesToString;
			}

			public override DBInt Type 
			{
				get { return DBTypes.CHAR; }
			}


			// Operator Methods
			public override bool OpEqual(DBDataType lhs, DBDataType rhs)
			{
				// Casting both sides to DBChar selects the static operator, so padding is ignored;
				// an argument that is not a DBChar throws InvalidCastException.
				if (!((DBChar)lhs == (DBChar)rhs)) { return false; }
				return true;
			}

			public override bool OpNotEqual(DBDataType lhs, DBDataType rhs)
			{
				if ((DBChar)lhs == (DBChar)rhs) { return false; }
				return true;
			}

			public override bool OpGreaterEqual(DBDataType lhs, DBDataType rhs)
			{
				return _compare((DBChar)lhs, (DBChar)rhs) >= 0;
			}
			
			public override bool OpLessEqual(DBDataType lhs, DBDataType rhs)
			{
				return _compare((DBChar)lhs, (DBChar)rhs) <= 0;
			}

			public override bool OpGreater(DBDataType lhs, DBDataType rhs)
			{
				return _compare((DBChar)lhs, (DBChar)rhs) > 0;
			}
			public override bool OpLess(DBDataType lhs, DBDataType rhs)
			{
				return _compare((DBChar)lhs, (DBChar)rhs) < 0;
			}

			// Compares the bytes in order over the shorter length; past it, the longer one is the
			// greater where it holds more than the zero bytes that pad a stored CHAR(n).
			private static int _compare(DBChar lhs, DBChar rhs)
			{
				int min = lhs.Length;
				if (lhs.Length > rhs.Length) { min = rhs.Length; }
				for (int i = 0; i < min; i++)
				{
					// Returns the difference of the first unequal bytes: "ABC" against "ABD" gives
					// 0x43 - 0x44 = -1, so lhs is less.
					if (lhs.Bytes[i] != rhs.Bytes[i]) { return lhs.Bytes[i] - rhs.Bytes[i]; }
				}
				// "AB" against "AB" followed by a zero byte finds no nonzero tail byte on either
				// side and returns 0.
				for (int i = min; i < lhs.Length; i++)
				{
					if (lhs.Bytes[i] != 0) { return 1; }
				}
				for (int i = min; i < rhs.Length; i++)
				{
					if (rhs.Bytes[i] != 0) { return -1; }
				}
				return 0;
			}

					
			public static bool operator==(DBChar lhs, DBChar rhs)
			{
				return _compare(lhs, rhs) == 0;
			}
			
			public static bool operator!=(DBChar lhs, DBChar rhs)
			{
				return _compare(lhs, rhs) != 0;
			}
			
			public static DBChar operator+(DBChar lhs, DBChar rhs)
			{	
				// Joins the raw bytes, padding included: "AB" with a zero byte, joined with "C",
				// gives A, B, 0, C, which is not == "ABC" because 0 is less than 'C'.
				byte[] value = new byte[lhs.Length+rhs.Length];
				Array.Copy(lhs.Bytes, 0, value, 0, lhs.Length);
				Array.Copy(rhs.Bytes, 0, value, lhs.Length, rhs.Length);
				return new DBChar(value);
			}

			#region IConvertible Members

			/// <summary>
			/// Only the string conversions and ToType do anything, and ToType returns this object
			/// whatever type is asked for; every numeric, boolean, char and date conversion throws
			/// InvalidCastException.
			/// </summary>
			TypeCode IConvertible.GetTypeCode()
			{
				return TypeCode.Object;
			}

			bool IConvertible.ToBoolean(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			byte IConvertible.ToByte(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			char IConvertible.ToChar(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			DateTime IConvertible.ToDateTime(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			decimal IConvertible.ToDecimal(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			double IConvertible.ToDouble(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			short IConvertible.ToInt16(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			int IConvertible.ToInt32(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			long IConvertible.ToInt64(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			sbyte IConvertible.ToSByte(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			float IConvertible.ToSingle(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			string IConvertible.ToString(IFormatProvider format)
			{
				return this.ToString();
			}

			object IConvertible.ToType(Type conversion_type, IFormatProvider format)
			{
				return this;
			}

			ushort IConvertible.ToUInt16(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			uint IConvertible.ToUInt32(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			ulong IConvertible.ToUInt64(IFormatProvider format)
			{
				throw new InvalidCastException();
			}

			#endregion
		}
}
