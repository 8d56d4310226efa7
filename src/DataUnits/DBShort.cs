/*
 * Wraps a 16-bit signed integer as a two-byte DBDataType value, written and read through an Int16
 * pointer into m_value in native byte order. The comparison and arithmetic operators reinterpret
 * both operands' two-byte arrays. Arithmetic is done in int and then truncated back to Int16. The
 * Op* overrides cast their DBDataType arguments and defer to those operators. The IConvertible
 * members accept widening and floating conversions and refuse the narrower targets.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataUnits
{
    public class DBShort : DBDataType, IConvertible
    {
        public DBShort(Int16 val)
        {
            m_value = new byte[2];
            unsafe
            {
                fixed (byte* bp = m_value)
                {
                    // Writes the Int16 over both new bytes; DBShort(258) on a little-endian
                    // machine leaves Bytes as 02 01.
                    Int16* val_p  = (Int16*)bp;
                    *val_p      = val;
                }
            }
        }

        public DBShort(byte[] bytes)
        {
            // Only an exact two-byte array is accepted, because every member reads m_value as a
            // whole Int16; the bytes are copied, not shared.
            if (bytes.Length == 2)
            {
                m_value = new byte[2];
                this.SetBytes(bytes, 0, 0, 2);
            }
            else
                throw new Exception("DBShort must be initialized with 4 byte array");
        }

        /// <summary>
        /// Values come in through this conversion or the constructors; there is no conversion
        /// operator back to Int16, so the number comes out through IConvertible, ToString or Bytes.
        /// </summary>
        public static implicit operator DBShort (Int16 val)
            { return new DBShort(val); }

        public override bool Equals(object o)
        {
            // Null and other types, including a DBInt holding the same number, compare unequal.
            if (!(o is DBShort)) 
                return false;

            DBShort d = (DBShort)o;

            unsafe
            {
                fixed (byte* b_p = m_value)
                {
                    fixed (byte* rhs = d.Bytes)
                    {
                        return (*((Int16*)b_p) == *((Int16*)rhs)) ? true : false;
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the decoded Int16, so values equal under Equals hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unsafe
            {
                fixed (byte* b_p = m_value)
                {
                    Int16 i = *((Int16*)b_p);
                    return (i.GetHashCode());
                }
            }
        }

        public override string ToString()
            {
                unsafe
                {
                    fixed (byte* b_p = m_value)
                    {
                        Int16 i = *((Int16*)b_p);
                        return (i.ToString());
                    }
                }
            }


        /// <summary>
        /// The type tag is a DBInt supplied by DBTypes, not a DBShort.
        /// </summary>
        public override DBInt Type
            { get { return DBTypes.SHORT; } }

        // Overloaded == operators.
        public override bool OpEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs == (DBShort)rhs)) return false; else return true; }
        /// <summary>
        /// Each Op* override casts both arguments to DBShort, so a DBInt or other subclass throws
        /// InvalidCastException; the result matches the static operator of the same name.
        /// </summary>
        public override bool OpNotEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs  != (DBShort)rhs)) return false; else return true; }
        public override bool OpGreaterEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs >= (DBShort)rhs)) return false; else return true; }
        public override bool OpLessEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs <= (DBShort)rhs)) return false; else return true; }
        public override bool OpGreater(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs > (DBShort)rhs)) return false; else return true; }
        public override bool OpLess(DBDataType lhs, DBDataType rhs)
            { if (!((DBShort)lhs < (DBShort)rhs)) return false; else return true; }


        // Direct access to comparison ops.
        public static bool operator==(DBShort lhs, DBShort rhs)
            {
                // Pinning holds both arrays in place while their first two bytes are read as
                // Int16; a null operand throws as soon as its Bytes is read.
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) == *((Int16*)rhs_p)) ? true : false;
                        }
                    }
                }
            }
        public static bool operator!=(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) == *((Int16*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        /// <summary>
        /// Computed as not-less, e.g. -2 &gt;= -2 is true because -2 &lt; -2 is false.
        /// </summary>
        public static bool operator>=(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) < *((Int16*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        /// <summary>
        /// Computed as not-greater, the mirror of &gt;=.
        /// </summary>
        public static bool operator<=(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) > *((Int16*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        public static bool operator>(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) > *((Int16*)rhs_p)) ? true : false;
                        }
                    }
                }
            }
        public static bool operator<(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((Int16*)lhs_p) < *((Int16*)rhs_p)) ? true : false;
                        }
                    }
                }
            }

        /// <summary>
        /// The Int16 operands promote to int, so the sum cannot overflow there; the unchecked
        /// (Int16) cast then keeps the low 16 bits, e.g. 30000 + 30000 = 60000 becomes -5536.
        /// </summary>
        public static DBShort operator+(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBShort)(Int16)(*((Int16*)lhs_p) + *((Int16*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Truncates the same way, e.g. -30000 - 10000 = -40000 becomes 25536.
        /// </summary>
        public static DBShort operator-(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBShort)(Int16)(*((Int16*)lhs_p) - *((Int16*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Only the low 16 bits of the int product survive, e.g. 300 * 300 = 90000 becomes 24464.
        /// </summary>
        public static DBShort operator*(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBShort)(Int16)(*((Int16*)lhs_p) * *((Int16*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Division truncates toward zero in int, e.g. 7 / 2 gives 3; -32768 / -1 yields 32768 in
        /// int, which the cast turns back into -32768. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static DBShort operator/(DBShort lhs, DBShort rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBShort)(Int16)(*((Int16*)lhs_p) / *((Int16*)rhs_p))));
                        }
                    }
                }
            }

        // Private helpers for conversions.
        private Int16 _BytesToInt16
            {
                // Decodes m_value as an Int16 in native order; each numeric conversion below
                // starts from this value.
                get
                {
                    unsafe
                    {
                        fixed (byte* b_p = m_value)
                        {
                            Int16* value_p = (Int16*)b_p;
                            Int16 value = *value_p;
                            return value;
                        }
                    }
                }
            }


        // IConvertible implementation.

        TypeCode IConvertible.GetTypeCode()
            {
                // Reporting Object sends Convert methods given a DBShort to the matching member
                // below.
                return TypeCode.Object;
            }

        /// <summary>
        /// Boolean, Byte, Char, DateTime, SByte and UInt16 conversions all throw
        /// InvalidCastException regardless of the value.
        /// </summary>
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
                return Convert.ToDecimal(_BytesToInt16);
            }

        double IConvertible.ToDouble(IFormatProvider format)
            {
                return Convert.ToDouble(_BytesToInt16);
            }

        /// <summary>
        /// Unlike DBInt, Int16 is accepted here because it is the stored width.
        /// </summary>
        short IConvertible.ToInt16(IFormatProvider format)
            {
                return _BytesToInt16;
            }

        /// <summary>
        /// Widening to int and long is implicit, so every value converts.
        /// </summary>
        int IConvertible.ToInt32(IFormatProvider format)
            {
                return _BytesToInt16;
            }

        long IConvertible.ToInt64(IFormatProvider format)
            {
                return _BytesToInt16;
            }

        /// <summary>
        /// Refused even for values that would fit, such as 5.
        /// </summary>
        sbyte IConvertible.ToSByte(IFormatProvider format)
            {
                throw new InvalidCastException();
            }

        float IConvertible.ToSingle(IFormatProvider format)
            {
                return Convert.ToSingle(_BytesToInt16);
            }

        String IConvertible.ToString(IFormatProvider format)
            {
                return this.ToString();
            }

        Object IConvertible.ToType(Type conversion_type, IFormatProvider format)
            {
                // Returns this object when the requested type is DBShort or a base or interface of
                // it; otherwise the Int16 goes to Convert.ChangeType, so typeof(int) gives a boxed
                // int and typeof(string) gives "12" for 12.
                return conversion_type.IsInstanceOfType(this) ? this : Convert.ChangeType(_BytesToInt16, conversion_type, format);
            }

        ushort IConvertible.ToUInt16(IFormatProvider format)
            {
                throw new InvalidCastException();
            }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException for a negative value such as -1, so only
        /// non-negative values convert; ToUInt64 does the same.
        /// </summary>
        uint IConvertible.ToUInt32(IFormatProvider format)
            {
                return Convert.ToUInt32(_BytesToInt16);
            }

        ulong IConvertible.ToUInt64(IFormatProvider format)
            {
                return Convert.ToUInt64(_BytesToInt16);
            }

    }   // class DBShort

}   // namespace DataUnits
