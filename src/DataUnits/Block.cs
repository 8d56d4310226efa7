using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;


namespace DataUnits
{
    /// <summary>
    /// Fixed 8192-byte page. The 64-byte header uses only bytes 0-7. Records (id, length, payload)
    /// grow upward from offset 64, and 2-byte address slots grow downward from the end.
    /// </summary>
    public class Block
    {
        private const int BLOCK_SIZE            = 8192;
        // m_BlockID -> 0-3, 4 bytes
        // m_Bytes   -> 4-5, 2 bytes (m_NumBobs)
        // m_Bytes   -> 6-7, 2 bytes (m_FreeSpace)
        private const short BLOCK_HEADER_LENGTH = 64;
        private const short BOB_HEADER_LENGTH   = 4;

        private int     m_BlockID;
        private byte[]  m_Bytes;
        private short   m_NumBobs;
        private short   m_FreeSpace;

        private InternalIndex   m_InternalIndex;


        /**
        <summary>Create a block initialized from bytes retrieved from secondary media.</summary>
        <returns></returns>
        <param name="block_id">ID block should have.</param>
        <param name="bytes">Raw data used to initialize block.</param>
        <exception name="System.Exception">Thrown if block_id is unexpected.</exception>
        */
        public Block(int block_id, byte[] bytes)
        {
            // The bytes must begin with block_id or the constructor throws. The in-memory index is
            // rebuilt from the slot area.
            m_BlockID   = block_id;
            m_Bytes     = bytes;

            _readHeaderData();
            _readBlockIndex();
        }


        private Block()
        {}


        //=========================================================
        // class methods:
        //=========================================================

        public void UpdateBOB(DBAddress address, DBBinaryObject bob)
        {
            // Updates in place: the new length must not exceed the old one. Neighbouring records
            // do not move, and free space is unchanged.
            if (address.BlockID != this.BlockID)
                throw new Exception("Attempted to update row in wrong block.");

            short old_address = m_InternalIndex.GetAddress(address.BobID);
            short old_length  = BitConverter.ToInt16(m_Bytes, old_address + 2);

            if (old_length < bob.Length)
                throw new Exception("Attempted update where new row larger than existing row.");

            System.Array.Copy(bob.Bytes, 0, m_Bytes, old_address + BOB_HEADER_LENGTH, bob.Length);
            // GetBytes(int) yields 4 bytes; the first 2 are the low 16 bits on little-endian
            // platforms.
            System.Array.Copy(BitConverter.GetBytes(bob.Length), 0, m_Bytes, old_address + 2, 2);
            m_InternalIndex.UpdateIndexLength(address.BobID, Convert.ToInt16(bob.Length));
        }

        /**
        Returns a binary object containing the bytes of the BOB.
        <summary></summary>
        <returns></returns>
        <param></param>
        <exception></exception>
        */
        public DBBinaryObject      GetBOB    (DBAddress address)
        {
            if (address.BlockID != this.BlockID)
                throw new Exception("Attempted to get row from wrong block.");

            short bob_address = m_InternalIndex.GetAddress(address.BobID);
            short bob_length = BitConverter.ToInt16(m_Bytes, bob_address + 2);

            DBBinaryObject  bob = new DBBinaryObject(bob_length);

            // Copies bytes out of Block and into DBBinaryObject.
            bob.SetBytes(m_Bytes, bob_address + BOB_HEADER_LENGTH, 0, bob_length);

            return (bob);
        }

        /**
            BOB Memory Layout:

            Block Header
            Value   (bob id (2 bytes), value length (2 bytes), value)
            Value
            ...
            (empty memory)
            ...
            Address (2 bytes)
            Address (2 bytes)
            ...

            N bytes take up N + 4 + 2 memory:

            there is a 2 byte index entry holding the address of the bob
            4 byte column header (2 byte bob id and 2 byte length)

            Value grows from the top down, address index grows from the bottom up.
         */

        /**
        Inserts the binary valued BOB, assigns a unique ID to it, and places it into the block.
        <summary></summary>
        <returns></returns>
        <param></param>
        <exception></exception>
        */
        public DBAddress        InsertBOB (DBBinaryObject bob)
        {
            // m_FreeSpace already has the next record's 6 bytes of overhead taken out, so the
            // payload alone is compared.
            if (bob.Length > m_FreeSpace)
                throw new Exception("Binary object inserted into block with insufficient space.");

            // 1) create unique key id.
            short bob_id = _createUniqueBobID();

            // 2) Find end of bob memory.
            Int16 bob_address = BLOCK_HEADER_LENGTH;
            // If there are no bobs, the last Bob's address is the header length.
            if (m_NumBobs > 0)
                bob_address += Convert.ToInt16(m_InternalIndex.GetAddress(m_InternalIndex.HighID) + m_InternalIndex.GetLength(m_InternalIndex.HighID) + BOB_HEADER_LENGTH - BLOCK_HEADER_LENGTH);

            // Slot for record n (0-based): 8192 - 2n - 2, so 8190, 8188, and so on.
            Int16 index_address = Convert.ToInt16(Block.BlockSize - (2 * m_NumBobs) - 2);

            // Write id.
            System.Array.Copy(BitConverter.GetBytes(bob_id), 0, m_Bytes, bob_address, 2);
            
            // Write BOB length.
            System.Array.Copy(BitConverter.GetBytes(bob.Length), 0, m_Bytes, bob_address + 2, 2);

            // Write BOB at specified address.
            System.Array.Copy(bob.Bytes, 0, m_Bytes, bob_address + BOB_HEADER_LENGTH, bob.Length);

            // Repair header data.
            m_NumBobs++;
            // Each record costs its payload + 4 header bytes + 2 slot bytes.
            m_FreeSpace -= Convert.ToInt16(bob.Length + BOB_HEADER_LENGTH + 2);

            _updateNumBobs(m_NumBobs);
            _updateFreeSpace(m_FreeSpace);

            // Add index record:
            // (working inward, instead of up)

            System.Array.Copy(BitConverter.GetBytes(bob_address), 0, m_Bytes, index_address, 2);

            m_InternalIndex.AddIndex(bob_address, bob_id, Convert.ToInt16(bob.Length));

            DBAddress address = new DBAddress();
            // Convert.ToInt16 throws OverflowException if m_BlockID exceeds 32767.
            address.BlockID = Convert.ToInt16(m_BlockID);
            address.BobID   = bob_id;

            return address;
        }


        /// <summary>
        /// Ids equal the record count before the insert (0, 1, 2, ...), in insertion order.
        /// </summary>
        private Int16 _createUniqueBobID()
        {
            if (m_NumBobs == 0)
                return (0);
            return (m_NumBobs);
        }

        // Helpers.
        public static Block     CreateEmptyBlock(int block_id)
        {
            Block b = new Block();

            b.FormatBlock(block_id);

            return(b);
        }

        /**
        <summary>Erase all data from block and make it empty.</summary>
        <returns></returns>
        <param name="block_id">ID to attach to block.</param>
        <exception></exception>
        */
        public void FormatBlock(int block_id)
        {
            m_Bytes = new byte[BlockSize];
            m_BlockID = block_id;

            m_NumBobs = 0;
            // An empty block gives 8192 - 64 - 6 = 8122, which is the largest payload of a single
            // record.
            m_FreeSpace = Convert.ToInt16(BlockSize - BlockHeaderLength - (BOB_HEADER_LENGTH + sizeof(Int16)));
            // Each record takes at least 6 bytes, so 8192/6 = 1365 entries is an upper bound.
            m_InternalIndex = new InternalIndex(BlockSize / (BOB_HEADER_LENGTH + sizeof(Int16)));

            _updateBlockID(m_BlockID);
            _updateNumBobs(m_NumBobs);
            _updateFreeSpace(m_FreeSpace);
        }

        /// <summary>
        /// Offsets 6, 4 and 0 must match _readHeaderData and Index._readBlockHeader.
        /// </summary>
        private void _updateFreeSpace(Int16 free_space)
        {
            System.Array.Copy(BitConverter.GetBytes(free_space), 0, m_Bytes, 6, 2);
        }

        private void _updateNumBobs(Int16 num_bobs)
        {
            System.Array.Copy(BitConverter.GetBytes(num_bobs), 0, m_Bytes, 4, 2);
        }

        private void _updateBlockID(int block_id)
        {
            System.Array.Copy(BitConverter.GetBytes(block_id), 0, m_Bytes, 0, 4);
        }

        private void _readHeaderData()
        {
            Int32 block_id = BitConverter.ToInt32(m_Bytes, 0);
            if (block_id != this.m_BlockID)
                throw new Exception("Loaded block has unexpected BlockID.");

            m_NumBobs = BitConverter.ToInt16(m_Bytes, 4);
            m_FreeSpace = BitConverter.ToInt16(m_Bytes, 6);
        }

        /// <summary>
        /// Walks the slots from 8190 downward, i.e. in insertion order, so the last entry added
        /// becomes HighID as InsertBOB expects.
        /// </summary>
        private void _readBlockIndex()
        {
            m_InternalIndex = new InternalIndex(BlockSize / (BOB_HEADER_LENGTH + sizeof(Int16)));

            // Start reading index from the top of the block down, in order of
            // increasing address.

            int index_address   = Block.BlockSize - sizeof(Int16);
            
            for (int i = 0; i < m_NumBobs; i++)
            {
                Int16 bob_address   = BitConverter.ToInt16(m_Bytes, index_address);
                Int16 bob_id        = BitConverter.ToInt16(m_Bytes, bob_address);
                Int16 bob_length    = BitConverter.ToInt16(m_Bytes, bob_address + 2);

                m_InternalIndex.AddIndex(bob_address, bob_id, bob_length);

                index_address -= 2;
            }
        }
        
        // Accessors.
        public static int       BlockSize
            { get { return    (BLOCK_SIZE); } }
        public static short     BlockHeaderLength
            { get { return    (BLOCK_HEADER_LENGTH); } }
        public byte[]           Bytes
            { get { return    (m_Bytes); } }
        public int              BlockID
            { get { return (m_BlockID); } }
        public int              FreeSpace
            { get { return (m_FreeSpace); } }


        // Support classes.
        private class InternalIndex
        {
            private InternalIndexAddress[]  m_Index;
            private int                     m_counter;


            public InternalIndex(int index_length)
            {
                m_Index     = new InternalIndexAddress[index_length];
                m_counter     = -1;
            }

            public void     AddIndex(Int16 bob_address, Int16 bob_id, Int16 bob_length)
            {
                m_counter++;
                m_Index[m_counter].Address  = bob_address;
                m_Index[m_counter].ID       = bob_id;
                m_Index[m_counter].Length   = bob_length;
            }

            public void     UpdateIndexLength(Int16 bob_id, Int16 bob_length)
            {
                for (int i = 0; i < this.BOBsInIndex; i++)
                {
                    if (m_Index[i].ID == bob_id)
                    {
                        m_Index[i].Length = bob_length;
                        break;
                    }
                }
            }
            
            /// <summary>
            /// Linear search; -1 if the id is absent.
            /// </summary>
            public Int16    GetAddress(Int16 bob_id)
            {
                for (int i = 0; i < this.BOBsInIndex; i++)
                {
                    if (m_Index[i].ID == bob_id)
                        return (m_Index[i].Address);

                }
                return (-1);
            }

            public Int16    GetLength(Int16 bob_id)
            {
                for (int i = 0; i < this.BOBsInIndex; i++)
                {
                    if (m_Index[i].ID == bob_id)
                        return (m_Index[i].Length);

                }

                return (-1);
            }

            /// <summary>
            /// "High" means the most recently added entry. With no entries, m_counter is -1 and
            /// indexing throws.
            /// </summary>
            public Int16    HighAddress 
                { get { return (m_Index[m_counter].Address); } }
            public Int16    HighID 
                { get { return (m_Index[m_counter].ID); } }

            public int      BOBsInIndex
                { get { return (m_counter + 1); } }

            private struct  InternalIndexAddress
            {
                public Int16    Address;
                public Int16    Length;
                public Int16    ID;
            }

        }

    }   // class Block
}   // namespace DataUnits
