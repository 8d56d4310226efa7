using System.IO;

namespace FileIndex
{
    /// <summary>
    /// This is a node in the B-Tree index we use to index
    /// blocks of data.
    /// </summary>
    public class IndexNode
    {
        /// <summary>
        /// Is this node a leaf node
        /// </summary>
        private bool p_leaf;

        /// <summary>
        /// The current number of keys stored in this node
        /// </summary>
        private int p_numKeys;

        /// <summary>
        /// The keys. 
        /// </summary>
        private int[] p_keys; 

        /// <summary>
        /// A list of addresses. 
        /// </summary>
        private long[] p_block; 

        /// <summary>
        /// A list of disk addresses for the keys
        /// </summary>
        private long[] p_children;

        /// <summary>
        /// The disk address of this node on disk.
        /// </summary>
        private long p_diskAddress;

        /// <summary>
        /// This is the first constructor that takes in the number of
        /// keys that should be stored in a node.
        /// </summary>
        /// <param name="minKeys">The number of keys for each node</param>
        public IndexNode(int minKeys)
        {

            // the maximum number of keys is one less than two times the minimum keys
            int maxKeys = (minKeys * 2) - 1;

            // maxKeys is the number of keys
            p_keys = new int[maxKeys];
            // Slot i of p_keys and slot i of p_block belong together: a key and the offset of its
            // block. For minKeys t, both arrays have 2t-1 entries, e.g. 5 for t = 3.
            p_block = new long[maxKeys];

            // Node can have one more child than keys
            // So if there are 3 keys in a node, there will be 4 children pointers 
            p_children = new long[p_keys.Length + 1];

            // set NumKeys to -1 so that we have
            // a marker to know if the node is loaded or not.
            p_numKeys = -1;
        }

        /// <summary>
        /// Is the node a leaf node.
        /// <remarks>We expose this field as a property so that 
        /// when this node is read off of disk, we know if we are a leaf node
        /// </remarks>
        /// </summary>
        public bool Leaf
        {
            get { return p_leaf; }
            set { p_leaf = value; }
        }

        /// <summary>
        /// The number of keys in the node.
        /// <remarks>If we are reading in a node, we can tell how many
        /// keys the node has</remarks>
        /// </summary>
        public int NumKeys
        {
            get { return p_numKeys; }
            set { p_numKeys = value; }
        }

        /// <summary>
        /// Set the disk address for the child of this node.
        /// </summary>
        /// <param name="i">the child</param>
        /// <param name="child">the address of the child</param>
        public void SetChild(int i, long child)
        {
            // Accessors are 1-based, so position i maps to array index i - 1. Valid positions are
            // 1..2t-1 for keys and blocks and 1..2t for children; 0 throws
            // IndexOutOfRangeException.
            p_children[i - 1] = child;
        }

        /// <summary>
        /// Get the disk address of the child.
        /// </summary>
        /// <param name="i">The child</param>
        public long GetChild(int i)
        {
            return p_children[i - 1];
        }

        /// <summary>
        /// Set the key (ie the block number) or the ith key.
        /// </summary>
        /// <param name="i">the key</param>
        /// <param name="k">the key</param>
        public void SetKey(int i, int k)
        {
            p_keys[i - 1] = k;
        }

        /// <summary>
        /// Get a key.
        /// </summary>
        /// <param name="i">the ith key</param>
        public int GetKey(int i)
        {
            return p_keys[i - 1];
        }

        public long GetBlock(int i)
        {
            return p_block[i - 1];
        }

        public void SetBlock(int i, long block_address)
        {
            p_block[i - 1] = block_address;
        }


        /// <summary>
        /// Save this node to disk
        /// </summary>
        /// <param name="bw">The binary writer to use to save this 
        /// node to disk.  Save the node to the position located in
        /// the stream (at p_diskAddress).</param>
        public void SaveNodeToDisk(BinaryWriter bw)
        {
            System.Threading.Monitor.Enter(bw.BaseStream);
            {
                // On-disk record: leaf as a bool (1 byte), NumKeys as a short (2), each key (4)
                // with its block address (8), then each child (4). All slots are written whatever
                // NumKeys is, so every node with the same t has one size and can be rewritten in
                // place, e.g. t = 3: 1 + 2 + 5*12 + 6*4 = 87 bytes.
                bw.BaseStream.Seek(p_diskAddress, SeekOrigin.Begin);
                bw.Write(p_leaf);
                bw.Write((short)p_numKeys);
                for (int i = 0; i < p_keys.Length; i++)
                {
                    bw.Write(p_keys[i]);
                    bw.Write(p_block[i]);
                }
                for (int i = 0; i < p_children.Length; i++)
                {
                    // Children take 4 bytes here, while block addresses take 8. LoadNodeFromDisk
                    // reads children back with ReadInt32, so the two methods must change together.
                    bw.Write((int)p_children[i]);
                }
            }
            System.Threading.Monitor.Exit(bw.BaseStream);
        }

        /// <summary>
        /// Load the node from disk
        /// </summary>
        /// <param name="br">This is the reader we should use to 
        /// read the node off of disk.</param>
        public void LoadNodeFromDisk(BinaryReader br)
        {
            // Locks the same stream object as SaveNodeToDisk and Index, so a load never
            // interleaves with another thread's seek.
            lock (br.BaseStream)
            {
                br.BaseStream.Seek(p_diskAddress, SeekOrigin.Begin);
                p_leaf = br.ReadBoolean();
                // The read order must match SaveNodeToDisk field for field.
                p_numKeys = br.ReadInt16();
                for (int i = 0; i < p_keys.Length; i++)
                {
                    p_keys[i] = br.ReadInt32();
                    p_block[i] = br.ReadInt64();
                }
                for (int i = 0; i < p_children.Length; i++)
                {
                    p_children[i] = br.ReadInt32();
                }
            }
        }

        /// <summary>
        /// The disk address of the node.
        /// </summary>
        public long DiskAddress
        {
            get { return p_diskAddress; }
            set { p_diskAddress = value; }
        }


    }
}
