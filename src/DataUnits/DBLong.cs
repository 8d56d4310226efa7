/*
 * Holds a 64-bit integer as an 8-byte array in native byte order, and reads those bytes back as a
 * long through pinned pointers whenever it needs the value. Every comparison, arithmetic operator
 * and conversion decodes its operands this way, so each array read must have at least 8 bytes;
 * both constructors size it to 8. The Op methods downcast their DBDataType arguments and defer to
 * the typed operators. Arithmetic results come back as new DBLong values through the implicit long
 * conversion.
 */
using System;

namespace DataUnits
{
	public class DBLong : DBDataType, IConvertible
	{
		// Constructor Methods
		public DBLong(long val)
		{
			
			// Writing through a long pointer stores val in native byte order; on a little-endian
			// host, 1 becomes 01 followed by seven zero bytes.
			m_value = new byte[8];
			unsafe
			{
				fixed (byte* o = m_value)
				{
					long* result = (long*)o;
					*result = val;
				}
			}	
		}

		public DBLong(byte[] bytes)
		{
			// Any length other than 8 is rejected here, since every later read takes 8 bytes
			// through a long pointer.
			if (bytes.Length != 8)
			{
				throw new Exception("DBLong must be initialized with 8 byte array");
			}

			m_value = new byte[8];
			SetBytes(bytes, 0, 0, 8);
		}

		// Conversion operators
		public static implicit operator DBLong (long val)
		{
			return new DBLong(val);
		}

		/// <summary>
		/// Widens the int to long, so assigning -1 stores all eight bytes as 0xFF.
		/// </summary>
		public static implicit operator DBLong (int val)
		{
			return new DBLong(val);
		}


		// Overrides/Implements
		public override bool Equals(object o)
		{
			if (!(o is DBLong))
			{
				return false;
			}
			
			DBLong their_value = (DBLong)o;
			unsafe
			{
				fixed(byte* first_val = m_value)
				{
					fixed(byte* second_val = their_value.Bytes)
					{
						// Compares the decoded longs; a null or a non-DBLong argument has already
						// returned false before any bytes are read.
						return *(long*)first_val == *(long*)second_val;
					}
				}
			}
		}
		public override int GetHashCode()
		{
			unsafe
			{
				fixed(byte* o = m_value)
				{
					long val = *(long*)o;
					// Hashes the decoded long, so values that are Equals always hash alike.
					return val.GetHashCode();
				}
			}
		}

		public override string ToString()
		{
			unsafe
			{
				fixed(byte* o = m_value)
				{
					long* val = (long*)o;
					return (*val).ToString();
				}
			}
		}

		public override DBInt Type 
		{ 
			get { return DBTypes.LONG; } 
		}

		public override bool OpEqual(DBDataType lhs, DBDataType rhs)
		{
			// Casting to DBLong selects the typed operator; an argument of another DBDataType
			// throws InvalidCastException.
			if (!((DBLong)lhs == (DBLong)rhs)) { return false; }
			return true;
		}

		public override bool OpNotEqual(DBDataType lhs, DBDataType rhs)
		{
			if (!((DBLong)lhs != (DBLong)rhs)) { return false; }
			return true;
		}

		public override bool OpGreaterEqual(DBDataType lhs, DBDataType rhs)
		{
			if (!((DBLong)lhs >= (DBLong)rhs)) { return false; }
			return true;
		}
		public override bool OpLessEqual(DBDataType lhs, DBDataType rhs)
		{
			if (!((DBLong)lhs <= (DBLong)rhs)) { return false; }
			return true;
		}

		public override bool OpGreater(DBDataType lhs, DBDataType rhs)
		{
			if (!((DBLong)lhs > (DBLong)rhs)) { return false; }
			return true;
		}

		public override bool OpLess(DBDataType lhs, DBDataType rhs)
		{
			if (!((DBLong)lhs < (DBLong)rhs)) { return false; }
			return true;

		}

		// Operator Methods
		public static bool operator==(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				// fixed pins both arrays so the garbage collector cannot move them while the
				// pointers are read.
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*(long*)left == *(long*)right);
					}
				}
			}
		}

		public static bool operator!=(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*(long*)left != *(long*)right?true:false);
					}
				}
			}
		}

		public static bool operator>=(DBLong lhs, DBLong rhs)
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*(long*)left >= *(long*)right) ? true:false;
					}
				}
			}
		}

		public static bool operator<=(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*(long*)left <= *(long*)right) ? true:false;
					}
				}
			}
		}

		public static bool operator>(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*((long*)left) > *(long*)right);
					}
				}
			}
		}

		public static bool operator<(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (*(long*)left < *(long*)right);
					}
				}
			}
		}

		public static DBLong operator+(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (DBLong)(*(long*)left + *(long*)right);
					}
				}
			}
		}

		public static DBLong operator-(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (DBLong)(*(long*)left - *(long*)right);
					}
				}
			}
		}

		public static DBLong operator*(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						return (DBLong)(*(long*)left * *(long*)right);
					}
				}
			}
		}

		public static DBLong operator/(DBLong lhs, DBLong rhs) 
		{
			unsafe
			{
				fixed(byte* left = lhs.Bytes)
				{
					fixed(byte* right = rhs.Bytes)
					{
						// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2
						// gives -3; a zero divisor throws DivideByZeroException.
						return (DBLong)(*(long*)left / *(long*)right);
					}
				}
			}
		}

		// Accessors/Modifiers
		private long _BytesToInt64
		{
			get 
			{
				// Decodes the stored bytes into the long that the IConvertible members return or
				// convert.
				unsafe
				{
					fixed(byte* o = m_value)
					{
						long* val = (long*)o;
						return *val;
					}
				}
			}
		}

		#region IConvertible Members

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
			return Convert.ToDecimal(_BytesToInt64);
		}

		double IConvertible.ToDouble(IFormatProvider format)
		{
			return Convert.ToDouble(_BytesToInt64);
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
			return _BytesToInt64;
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
			// Returns this when the requested type already fits it, such as DBLong or object.
			// Otherwise the long goes through ChangeType, so asking for int with 7 gives a boxed
			// 7, and a value outside int's range throws OverflowException.
			return conversion_type.IsInstanceOfType(this) ? this : Convert.ChangeType(_BytesToInt64, conversion_type, format);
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
			// Convert.ToUInt64 throws OverflowException for a negative value, so -1 fails while 5
			// gives 5.
			return Convert.ToUInt64(_BytesToInt64);
		}

		#endregion
	}
}
