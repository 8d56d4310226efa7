/*
 * Wraps a 32-bit signed integer as a four-byte DBDataType value, written and read through an int
 * pointer into m_value, so the bytes follow the machine's native order. The comparison and
 * arithmetic operators reinterpret both operands' byte arrays as int, and arithmetic builds a
 * fresh DBInt from the result. The Op* overrides cast their DBDataType arguments and defer to
 * those operators. The IConvertible members hand the same int to Convert, allowing widening and
 * some floating conversions but refusing most narrowing targets.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataUnits
{
    public class DBInt : DBDataType, IConvertible
    {
        public DBInt(int val)
        {
            m_value = new byte[4];
            unsafe
            {
                fixed (byte* bp = m_value)
                {
                    // Writes the int straight over the four new bytes; DBInt(5) on a little-endian
                    // machine leaves Bytes as 05 00 00 00.
                    int* val_p  = (int*)bp;
                    *val_p      = val;
                }
            }
        }

        public DBInt(byte[] bytes)
        {
            // Only an exact four-byte array is accepted because every other member reads m_value
            // as a whole int; the bytes are copied in, not shared.
            if (bytes.Length == 4)
            {
                m_value = new byte[4];
                this.SetBytes(bytes, 0, 0, 4);
            }
            else
                throw new Exception("DBInt must be initialized with 4 byte array");
        }

        /// <summary>
        /// Lets int literals and int results become DBInt values, which operator++ and the
        /// arithmetic operators rely on to wrap their results.
        /// </summary>
        public static implicit operator DBInt (int val)
            { return new DBInt(val); }
        /// <summary>
        /// Explicit because it decodes the stored bytes; (int)x for x built from 7 gives 7.
        /// </summary>
        public static explicit operator int (DBInt val)
            { return val._BytesToInt32; }
        /// <summary>
        /// Adds through operator+ with 1 converted implicitly, so the result is a new DBInt and
        /// val's bytes stay unchanged.
        /// </summary>
        public static DBInt operator++(DBInt val)
            { return val + 1; }

        public override bool Equals(object o)
        {
            // Null and any other type, including a DBShort holding the same number, compare
            // unequal.
            if (!(o is DBInt)) 
                return false;

            DBInt d = (DBInt)o;

            unsafe
            {
                fixed (byte* b_p = m_value)
                {
                    fixed (byte* rhs = d.Bytes)
                    {
                        return (*((int*)b_p) == *((int*)rhs)) ? true : false;
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the decoded int, so values equal under Equals hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unsafe
            {
                fixed (byte* b_p = m_value)
                {
                    int i = *((int*)b_p);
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
                        int i = *((int*)b_p);
                        return (i.ToString());
                    }
                }
            }


        /// <summary>
        /// The type tag is itself a DBInt supplied by DBTypes.
        /// </summary>
        public override DBInt Type
            { get { return DBTypes.INTEGER; } }

        // Overloaded == operators.
        public override bool OpEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs == (DBInt)rhs)) return false; else return true; }
        /// <summary>
        /// Each Op* override casts both arguments to DBInt, so any other DBDataType throws
        /// InvalidCastException; the result always equals the static operator of the same name.
        /// </summary>
        public override bool OpNotEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs  != (DBInt)rhs)) return false; else return true; }
        public override bool OpGreaterEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs >= (DBInt)rhs)) return false; else return true; }
        public override bool OpLessEqual(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs <= (DBInt)rhs)) return false; else return true; }
        public override bool OpGreater(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs > (DBInt)rhs)) return false; else return true; }
        public override bool OpLess(DBDataType lhs, DBDataType rhs)
            { if (!((DBInt)lhs < (DBInt)rhs)) return false; else return true; }


        // Direct access to comparison ops.
        public static bool operator==(DBInt lhs, DBInt rhs)
            {
                // Pinning keeps the arrays from moving while their first four bytes are read as
                // int; a null operand throws when its Bytes is read.
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) == *((int*)rhs_p)) ? true : false;
                        }
                    }
                }
            }
        public static bool operator!=(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) == *((int*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        /// <summary>
        /// Computed as not-less, e.g. 3 &gt;= 3 is true because 3 &lt; 3 is false.
        /// </summary>
        public static bool operator>=(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) < *((int*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        /// <summary>
        /// Computed as not-greater, the mirror of &gt;=.
        /// </summary>
        public static bool operator<=(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) > *((int*)rhs_p)) ? false : true;
                        }
                    }
                }
            }
        public static bool operator>(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) > *((int*)rhs_p)) ? true : false;
                        }
                    }
                }
            }
        public static bool operator<(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (*((int*)lhs_p) < *((int*)rhs_p)) ? true : false;
                        }
                    }
                }
            }

        /// <summary>
        /// The sum wraps rather than throwing, e.g. int.MaxValue + 1 gives int.MinValue, and the
        /// implicit conversion wraps it in a new DBInt.
        /// </summary>
        public static DBInt operator+(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBInt)(*((int*)lhs_p) + *((int*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Wraps the same way, e.g. int.MinValue - 1 gives int.MaxValue.
        /// </summary>
        public static DBInt operator-(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBInt)(*((int*)lhs_p) - *((int*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Products wrap modulo 2^32, e.g. 65536 * 65536 gives 0.
        /// </summary>
        public static DBInt operator*(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBInt)(*((int*)lhs_p) * *((int*)rhs_p))));
                        }
                    }
                }
            }
        /// <summary>
        /// Truncates toward zero, e.g. 7 / 2 gives 3 and -7 / 2 gives -3; a zero divisor throws
        /// DivideByZeroException even inside unchecked.
        /// </summary>
        public static DBInt operator/(DBInt lhs, DBInt rhs)
            {
                unsafe
                {
                    fixed (byte* lhs_p = lhs.Bytes)
                    {
                        fixed (byte* rhs_p = rhs.Bytes)
                        {
                            return (unchecked((DBInt)(*((int*)lhs_p) / *((int*)rhs_p))));
                        }
                    }
                }
            }

        // Private helpers for conversions.
        private int _BytesToInt32
            {
                // Decodes m_value as an int in native order; every numeric conversion below starts
                // here.
                get
                {
                    unsafe
                    {
                        fixed (byte* b_p = m_value)
                        {
                            int* value_p = (int*)b_p;
                            int value = *value_p;
                            return value;
                        }
                    }
                }
            }


        // IConvertible implementation.
        TypeCode IConvertible.GetTypeCode()
            {
                // Because Object is reported, Convert methods given a DBInt call the matching
                // member below rather than a built-in path.
                return TypeCode.Object;
            }
        /// <summary>
        /// Boolean, Byte, Char, DateTime, Int16, SByte and UInt16 conversions all throw
        /// InvalidCastException whatever the value.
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
                return Convert.ToDecimal(_BytesToInt32);
            }
        double IConvertible.ToDouble(IFormatProvider format)
            {
                return Convert.ToDouble(_BytesToInt32);
            }
        /// <summary>
        /// Refused even for values that would fit, such as 5, while ToInt32 and ToInt64 return the
        /// int directly.
        /// </summary>
        short IConvertible.ToInt16(IFormatProvider format)
            {
                throw new InvalidCastException();
            }
        int IConvertible.ToInt32(IFormatProvider format)
            {
                return _BytesToInt32;
            }
        /// <summary>
        /// The int widens implicitly to long, so every value converts.
        /// </summary>
        long IConvertible.ToInt64(IFormatProvider format)
            {
                return _BytesToInt32;
            }
        sbyte IConvertible.ToSByte(IFormatProvider format)
            {
                throw new InvalidCastException();
            }
        float IConvertible.ToSingle(IFormatProvider format)
            {
                return Convert.ToSingle(_BytesToInt32);
            }
        String IConvertible.ToString(IFormatProvider format)
            {
                return this.ToString();
            }
        Object IConvertible.ToType(Type conversion_type, IFormatProvider format)
            {
                // Returns this object when the requested type is DBInt or a base or interface of
                // it, such as DBDataType; otherwise the int goes to Convert.ChangeType, so
                // typeof(string) gives "42" for 42.
                return conversion_type.IsInstanceOfType(this) ? this : Convert.ChangeType(_BytesToInt32, conversion_type, format);
            }
        ushort IConvertible.ToUInt16(IFormatProvider format)
            {
                throw new InvalidCastException();
            }
        uint IConvertible.ToUInt32(IFormatProvider format)
            {
                // Convert.ToUInt32 throws OverflowException for a negative value such as -1, so
                // only non-negative ints convert; ToUInt64 behaves the same.
                return Convert.ToUInt32(_BytesToInt32);
            }
        ulong IConvertible.ToUInt64(IFormatProvider format)
            {
                return Convert.ToUInt64(_BytesToInt32);
            }

    }   // class DBInt

}   // namespace DataUnits
