/*
 * Holds an arbitrary run of bytes as a DBDataType whose length is fixed when it is built. Callers
 * fill it through SetBytes, and Block reads its Bytes and Length when storing a value or copies
 * stored bytes back into a new one.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;


namespace DataUnits
{
    public class DBBinaryObject : DBDataType
    {
        public DBBinaryObject(Int16 length)
            { m_value = new byte[length]; }
        public DBBinaryObject(Int32 length)
            { m_value = new byte[length]; }
        /// <summary>
        /// Copies the given array rather than keeping it, so later changes to the caller's array
        /// leave this object unchanged.
        /// </summary>
        public DBBinaryObject(byte[] bytes)
        {
            m_value = new byte[bytes.Length];
            this.SetBytes(bytes, 0, 0, bytes.Length);
        }
        public DBBinaryObject()
            { m_value = new byte[0]; }
        

        // Access value.
        public override DBInt       Type
            { get { return DBTypes.BINARY_OBJECT;} }

        public override void    SetBytes(byte[] bytes, int src_offset, int dest_offset, int length)
        {
            // Only the destination end is checked here, e.g. writing 6 bytes at offset 4 into an
            // 8-byte value throws; Array.Copy itself throws ArgumentException if the source range
            // is too short.
            if ((dest_offset + length) > m_value.Length)
                throw new Exception("Value added to BOB exceeds length.");
            System.Array.Copy(bytes, src_offset, m_value, dest_offset, length);
        }

        public override string      ToString()
        {
            return ("Binary Object, Length: " + m_value.Length);
        }
    }   // class DBBinaryObject
}   // DataUnits
