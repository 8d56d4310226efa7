/*
 * Packs a two-part address into four bytes: bytes 0 and 1 hold BlockID and bytes 2 and 3 hold
 * BobID, each a short in BitConverter's host byte order. Both property setters rewrite their half
 * of the array, and SetBytes decodes both fields again, so the shorts and the bytes always agree.
 * A DBChar of exactly four bytes converts into an address, and ToDBChar hands the bytes back out
 * as a DBChar.
 */
using System;

namespace DataUnits
{
	public class DBAddress : DBDataType
	{
		// Member variables
		private short m_Length;
		private byte[] m_ByteValue;

		private short m_BlockID;
		private short m_BobID;

		// Constructor Methods
		public DBAddress()
		{
			_initialize();
		}

		public DBAddress(short block_id, short bob_id)
		{
			_initialize();
			BlockID = block_id;
			BobID = bob_id;
		}

		private DBAddress(byte[] bytes)
		{
			_initialize();
			SetBytes(bytes, 0, 0, bytes.Length);
		}

		public static implicit operator DBAddress (DBChar char_address)
		{
			if (char_address.Length == 4) 
			{ 
				return new DBAddress(char_address.Bytes); 
			}

			throw new Exception("Attempted to create DBAddress with byte array greater or less than length of 4");
		}

		// Helper Methods
		private void _initialize()
		{
			m_Length = 4;
			m_ByteValue = new byte[m_Length];
		}
		
		// Accessors/Modifiers
		public override DBInt Type 
		{ 
			get { return DBTypes.ADDRESS; } 
		}

		public override int Length
		{
			get { return m_Length; }
		}

		public override byte[] Bytes
		{
			get { return m_ByteValue; }
		}
		
		public override void SetBytes(byte[] bytes, int src_offset, int dest_offset, int length)
		{
			// Only a length of exactly 4 is accepted, and the whole value is then filled from
			// src_offset.
			if (length != m_Length || dest_offset+length > bytes.Length)
			{
				throw new Exception("Byte value does not match length of datatype.");
			}

			Array.Copy(bytes, src_offset, m_ByteValue, 0, 4);
			m_BlockID = BitConverter.ToInt16(m_ByteValue, 0);
			m_BobID = BitConverter.ToInt16(m_ByteValue, 2);
		}


		public short BlockID
		{
			get { return m_BlockID; }
			set 
			{ 
				m_BlockID = value;
				// On a little-endian host, BlockID 5 and BobID 2 give the bytes 05 00 02 00.
				Array.Copy(BitConverter.GetBytes(m_BlockID), 0, m_ByteValue, 0, 2);
			}
		}
		
		public short BobID
		{
			get { return m_BobID; }
			set 
			{ 
				m_BobID = value; 
				Array.Copy(BitConverter.GetBytes(m_BobID), 0, m_ByteValue, 2, 2);
			}
		}

		// Overridden methods
		public override string ToString()
		{
			return "BLOCK ID: " + m_BlockID + ", BOB ID: " + m_BobID;
		}
	
		// Conversions
		public DBChar ToDBChar()
		{
			return new DBChar(m_ByteValue);
		}
	}
}
