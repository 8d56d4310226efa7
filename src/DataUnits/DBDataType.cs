/*
 * Defines the shared storage for database values. Each subclass keeps its encoded value in the
 * m_value byte array and exposes it through Length and Bytes. Each subclass also supplies a type
 * tag and may override the comparison methods. SetBytes copies a range of raw bytes into that
 * array, and the subclass constructors use it to load a value from bytes.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataUnits
{
    public abstract class DBDataType : ISerializable
    {
        /// <summary>
        /// Subclasses must assign this in every constructor; Length, Bytes and SetBytes all
        /// dereference it.
        /// </summary>
        protected byte[]    m_value;

        public abstract DBInt          Type
            {
                get;
            }
        public virtual int             Length
            { get { return m_value.Length; } }
        /// <summary>
        /// Returns the internal array itself, so writing to it changes the stored value.
        /// </summary>
        public virtual byte[]          Bytes
            { get { return m_value; } }

        public virtual void SetBytes(byte[] bytes, int src_offset, int dest_offset, int length)
        {
            // Rejects a copy that would read past the source or write past this value, e.g.
            // copying 4 bytes from source offset 2 of a 5-byte array throws, since 2 + 4 > 5.
            if (src_offset + length > bytes.Length || dest_offset + length > this.Length)
            {
                throw new System.ArgumentException();
            }

            // Pins both arrays so raw pointers can walk them; the loop then copies one byte at a
            // time from src to dest.
            unsafe
            {
                fixed (byte* src_bytes = bytes)
                {
                    fixed (byte* dest_bytes = m_value)
                    {
                        byte* src = src_bytes + src_offset;
                        byte* dest = dest_bytes + dest_offset;

                        for (int i = 0; i < length; i++)
                        {
                            *dest++ = *src++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These defaults ignore both arguments and return true; DBInt and DBShort override each
        /// one with a real comparison.
        /// </summary>
        public virtual bool OpEqual(DBDataType lhs, DBDataType rhs)
            { return true; }
        public virtual bool OpNotEqual(DBDataType lhs, DBDataType rhs)
            { return true; }
        public virtual bool OpGreaterEqual(DBDataType lhs, DBDataType rhs)
            { return true; }
        public virtual bool OpLessEqual(DBDataType lhs, DBDataType rhs)
            { return true; }
        public virtual bool OpGreater(DBDataType lhs, DBDataType rhs)
            { return true; }
        public virtual bool OpLess(DBDataType lhs, DBDataType rhs)
            { return true; }
    }
}
