using System;
using System.Threading;
using System.Collections;
using System.IO;
using DataUnits;  //from Globals project
using FileCache;  //from Cache project

namespace FileIndex
{
    /// <summary>
    /// Disk-resident B-tree that maps block IDs to the file offsets of their data blocks, all kept
    /// in one file. The first 64 bytes hold the header (minKeys), the root node always lives at
    /// ROOT, and every other node and block is appended at the end of the file. With minKeys t, a
    /// node holds t-1 to 2t-1 keys, except the root.
    /// </summary>
    public class Index
    {
        /// <summary>
        /// Disk address of the Root node.
        /// Uses 64 bytes to store details of the DB.
        /// </summary>
        private const short ROOT = 64;


        /// <summary>
        /// The size of the data stored on disks in bytes.
        /// Since 32 byte are used to hold information about the block the largest
        /// buiness object is (BLOCK_SIZE - 32).
        /// </summary>
        private const short BLOCK_SIZE = 8192;

        /// <summary>
        /// The root node of the index.
        /// </summary>
        private IndexNode p_root = null;

        /// <summary>
        /// The minimum number of keys (data blocks) that a 
        /// node of the index can have.
        /// </summary>
        private int p_minKeys;

        /// <summary>
        /// File stream that the Index reads and writes from.
        /// </summary>
        private FileStream p_fs = null;

        /// <summary>
        /// The binary reader that the index uses to read.
        /// </summary>
        private BinaryReader p_br = null;

        /// <summary>
        /// The binary writer the index uses to write.
        /// </summary>
        private BinaryWriter p_bw = null;

        /// <summary>
        /// Are our threads running?
        /// </summary>
        private bool m_running;  

        /// <summary>
        /// This queue will hold blocks that need to be updated.
        /// When a block is dequeued, it is matched up with a particular
        /// data block in the index.
        /// </summary>
        private Queue m_ChangeQueue;

        /// <summary>
        /// This queue is the backing store for the queue above.
        /// </summary>
        private Queue m_queue;

        /// <summary>
        /// Open the Index.
        /// </summary>
        /// <param name="filePath">The path used to open the file.</param>
        /// <param name="fileName">
        /// The name of the file where the index is contained.
        /// </param>
        public Index(string filePath, string fileName)
        {
            // open(or create) the index
            p_fs = new FileStream(filePath + fileName, 
                    FileMode.OpenOrCreate, FileAccess.ReadWrite);

            // set up the reader and writer
            p_br = new BinaryReader(p_fs);
            p_bw = new BinaryWriter(p_fs);

            // The header starts at offset 0. The reader and writer share p_fs, so the stream
            // position has to be set explicitly.
            p_br.BaseStream.Seek(0, SeekOrigin.Begin);
            try
            {
                // CreateTree writes minKeys as a 2-byte short followed by zero padding. This
                // 4-byte little-endian read therefore yields the same non-negative value as long
                // as those padding bytes stay zero.
                p_minKeys = p_br.ReadInt32();

                // The min keys need to be read in and then 
                // the root needs to be read in
                IndexNode x;
                x = new IndexNode(p_minKeys);
                x.DiskAddress = ROOT;
                // The root is always read from the fixed ROOT address. Insert keeps the root there
                // even after it splits, which is what lets this constructor find it.
                x.LoadNodeFromDisk(p_br);
                p_root = x;
            }
            catch
            {
                // Release the file handle before rethrowing, so a file too short to read does not
                // leave it open. A bare throw keeps the original stack trace.
                p_fs.Close();
                throw;
            }

            m_running = true;

            m_queue = new Queue();
            // Callers of AddToChangeQueue and the worker thread both go through this synchronized
            // wrapper. m_queue must not be used directly, or the locking is bypassed.
            m_ChangeQueue = Queue.Synchronized(m_queue);

            Thread process = new Thread(new ThreadStart(this._processChanges));
            process.Name = "Process_Change_Queue";
            // The thread is started last because the worker reads p_root and m_ChangeQueue. It is
            // a foreground thread, so the process keeps running until m_running becomes false,
            // normally through Close.
            process.Start();
        }

        /// <summary>
        /// We can create the tree based on how many datablocks can fit in a node.
        /// </summary>
        /// <param name="minKeys"> The minKeys of the Index.</param>
        /// <param name="filePath">Where the file will be saved.</param>
        /// <param name="fileName">What will the file be named.</param>
        public static void CreateTree(short minKeys, string filePath, string fileName)
        {
            // First, we create a root node
            IndexNode root= new IndexNode(minKeys);

            // Since the tree is only the root, its a leaf
            root.Leaf = true;

            // there are no keys in the tree
            root.NumKeys = 0;

            // Create the file we are going to use for the index
            FileStream fs = new FileStream(filePath + fileName, FileMode.Create);            
            BinaryWriter bw = new BinaryWriter(fs);

            // save minKeys since we need this to read a node of the index
            bw.Write(minKeys);

            // Pad out the root with zeroes so that the root node starts
            // at byte 64
            byte b = 0;
            // The 2 bytes of the short minKeys plus 62 zero bytes put the root at offset 64,
            // matching ROOT. Changing the type of minKeys changes this count.
            for (int i = 0; i < 62; i++)
            {
                bw.Write(b);
            }

            // never forget to assign the node a disk address
            root.DiskAddress = ROOT;

            // Write root to disk
            root.SaveNodeToDisk(bw);

            // close the streams
            bw.Close();
            fs.Close();                
        }

        /// <summary>
        /// Close the Index once all queued changes have been written.
        /// </summary>
        public void Close()
        {
            Console.Write("Shutting down");

            // wait for the change queue to empty
            while (m_ChangeQueue.Count > 0)
            {
                Console.Write(".");
                Thread.Sleep(400);
            }

            // stop the change thread and give it time to finish
            m_running = false;
            // The worker rechecks m_running after each 15 ms sleep. This pause gives it time to
            // leave its loop before the streams it writes to are closed.
            Thread.Sleep(1000);

            // close the streams
            p_br.Close();
            p_bw.Close();
            p_fs.Close();
        }

        /// <summary>
        /// Is the Index still running.
        /// </summary>
        public bool Running
        {
            get { return this.m_running; }
            // Setting this to false also stops the worker thread after its current pass.
            set { m_running = value; }
        }

        /// <summary>
        /// Add a block to the Change Queue.
        /// When we dequeue, the block will be saved to its proper location.
        /// </summary>
        /// <param name="block">The block to be saved to disk</param>
        public void AddToChangeQueue(Block block)
        {
            m_ChangeQueue.Enqueue(block);
        }

        /// <summary>
        /// This is the thread that will do all of the writing for us. (Pun intended)
        /// </summary>
        private void _processChanges()
        {
            // The worker drains the queue, then polls every 15 ms until m_running is false.
            while (m_running)
            {
                while (m_ChangeQueue.Count > 0)
                {

                    Block change = (Block)m_ChangeQueue.Dequeue();

                    IndexNode x = _searchTree(p_root, change.BlockID);

                    // If we haven't found it, wait a bit and try again one
                    // the insert thread has had some time to finish up.
                    // We have to do this since the change queue is in another
                    // thread and may have a change before the insert does.
                    // Thus the thead that finds the inserted block may not find it yet.
                    while (x == null)
                    {
                        // A change whose block ID is never inserted keeps the worker in this loop
                        // indefinitely. Only IDs that have been inserted, or are being inserted,
                        // may be queued.
                        x = _searchTree(p_root, change.BlockID);
                        Thread.Sleep(5);
                    }

                    // get the key
                    int key = 1;
                    // Keys are 1-based. Because x was found by searching for change.BlockID, this
                    // scan stops on that ID's slot, and GetBlock of the same slot gives the
                    // block's disk address.
                    while (x.GetKey(key) < change.BlockID)
                        key++;

                    // Write change to the proper place in the data block
                    // Only one thread can have the baseStream locked, so it protects us from
                    // writing down the middle of a block.
                    System.Threading.Monitor.Enter(p_bw.BaseStream);
                    {
                        // p_br and p_bw share p_fs, so holding this lock also keeps
                        // _readBlockHeader, LoadBlock and node loads and saves from moving the
                        // position between this Seek and Write.
                        p_bw.BaseStream.Seek(x.GetBlock(key), SeekOrigin.Begin);
                        p_bw.Write(change.Bytes);
                    }
                    System.Threading.Monitor.Exit(p_bw.BaseStream);
                }

                // This is the poll interval while the queue is empty. It also bounds how long
                // Close must wait for the loop to see m_running go false.
                Thread.Sleep(15);            
            }
        }

        /// <summary>
        /// I would like to think that this function actually allocates
        /// a node by writing to disk. :)
        /// </summary>
        /// <returns>The node we just allocated.</returns>
        public IndexNode AllocateNode()
        {
            // The constructor leaves NumKeys at -1 and every key at zero, and that is what gets
            // written here. Callers fill in the node and save it again at the same address.
            IndexNode x = new IndexNode(p_minKeys);

            // Only one thread can have the baseStream at a time
            // Prevents us from writing new nodes over each other.
            System.Threading.Monitor.Enter(p_bw.BaseStream);
            {
                // Seeking to the end and reading the position under one lock gives each new node a
                // distinct address. Two unlocked appends could receive the same end offset.
                p_bw.BaseStream.Seek(0, SeekOrigin.End);
                x.DiskAddress = p_bw.BaseStream.Position;
                // SaveNodeToDisk locks the same stream again. Monitor is reentrant on one thread,
                // so this nested lock does not deadlock.
                x.SaveNodeToDisk(p_bw);
            }
            System.Threading.Monitor.Exit(p_bw.BaseStream);
            return x;
        }
        
        /// <summary>
        /// Allocate a block.  Not a data block, but a whole block
        /// like a real disk block.
        /// </summary>
        /// <param name="blockID">the blockID of the block to create</param>
        /// <returns>The disk address of the block</returns>
        private long _allocateBlock(int blockID)
        {
            // Appends a new block for blockID at the end of the file. _insertNonFull stores the
            // returned offset as that key's block address.
            Block block = Block.CreateEmptyBlock(blockID);
            long address;

            // Only one thread can have the baseStream at a time
            // Prevents us from writing new nodes over each other.
            System.Threading.Monitor.Enter(p_bw.BaseStream);
            {
                p_bw.BaseStream.Seek(0, SeekOrigin.End);
                // The position is read after seeking to the end and before writing, inside the
                // lock, so it is the block's starting offset.
                address = p_bw.BaseStream.Position;
                p_bw.Write(block.Bytes);
            }
            System.Threading.Monitor.Exit(p_bw.BaseStream);
            return address;
        }

        /// <summary>
        /// Search the Index for a particular key.
        /// </summary>
        /// <param name="k">The key to search for</param>
        /// <returns>The node where the block is stored if found, else null</returns>
        public IndexNode SearchTree(int k)
        {
            return this._searchTree(p_root, k);
        }

        /// <summary>
        /// Search the Index for a particular key.
        /// <remarks>This is the recursive version that looks for the k at
        /// the point x in the tree.</remarks>
        /// </summary>
        /// <param name="x">Where in the tree to look for k</param>
        /// <param name="k">The key to search for</param>
        /// <returns>The node where the block is stored if found, else null</returns>
        public IndexNode SearchTree(IndexNode x, int k)
        {
            return this._searchTree(x, k);
        }

        /// <summary>
        /// This property will allow you to ask the Index what the highest
        /// data block is.
        /// </summary>
        public int HighBlock
        {
            get 
            { 
                // The rightmost leaf holds the largest key, and its last key is the answer. An
                // empty tree is a single root leaf with no keys, which gives 0.
                IndexNode x = _findLargest(p_root);
                if (x.NumKeys == 0)
                    return 0;
                else return x.GetKey(x.NumKeys); 
            }
        }

        /// <summary>
        /// Find how beaucoup space there is in the Index.
        /// </summary>
        /// <param name="bob">The data type that we want to search for</param>
        /// <param name="fc">The cache so that we don't return blocks that are already on disk </param>
        /// <returns>The blockID of a datablock that has room for the data type</returns>
        public int FindFreeSpaceOnDrive(DBBinaryObject bob, Cache fc)
        {
            return _findFreeSpace(p_root, bob.Length, fc);
        }

        /// <summary>
        /// Finds a block with at least space_needed free bytes whose ID is not in the cache. Each
        /// key's block is checked before the child to its left, and the rightmost child last.
        /// Returns the first match, or -1 when none qualifies. Every visited node and block header
        /// is read from disk.
        /// </summary>
        private int _findFreeSpace(IndexNode n, int space_needed, Cache fc)
        {
            
            int blockID = -1;

            int i = 1;
            if (n.Leaf)
            {
                for (; i <= n.NumKeys; i++)
                {
                    BlockHeader bh = _readBlockHeader(n.GetBlock(i));
                    if ((bh.FreeSpace >= space_needed) && (!fc.IsKeyInCache(bh.BlockID)))
                    {
                        return bh.BlockID;
                    }
                }
            }
            else
            {
                for (; i <= n.NumKeys; i++)
                {
                    // check to see if the block is in the Cache.
                    BlockHeader bh = this._readBlockHeader(n.GetBlock(i));
                    if ((bh.FreeSpace >= space_needed) &&
                        (!fc.IsKeyInCache(bh.BlockID)))
                    {
                        return bh.BlockID;
                    }

                    // if not, read in the child that is to the left of it.
                    IndexNode y = new IndexNode(p_minKeys);
                    y.DiskAddress = n.GetChild(i);
                    y.LoadNodeFromDisk(p_br);

                    // And recursively look through it.
                    blockID = this._findFreeSpace(y, space_needed, fc);

                    if (blockID > -1)
                        return blockID;
                }

                // After the loop, i is NumKeys + 1, the rightmost child, which the loop itself
                // never visits.
                IndexNode z = new IndexNode(p_minKeys);
                z.DiskAddress = n.GetChild(i);
                z.LoadNodeFromDisk(p_br);

                blockID = this._findFreeSpace(z, space_needed, fc);

                if (blockID > -1)
                    return blockID;

            }
            return blockID;
        }


        /// <summary>
        /// Read the two fields from a block header (neat)
        /// </summary>
        /// <param name="block_address">
        /// the address of the block header
        /// </param>
        /// <returns>The block header that we just read in.</returns>
        private BlockHeader _readBlockHeader(long block_address)
        {
            // Header layout at the start of a block: Int32 BlockID, Int16 NumBobs, Int16
            // FreeSpace, in that order.
            BlockHeader bh;
            bh = new BlockHeader();

            // two threads shouldn't be reading from the BinaryReader at the same time
            System.Threading.Monitor.Enter(p_br.BaseStream);
            {
                // The Seek and the three reads must happen under one lock. Another thread moving
                // the shared stream position between them would produce a wrong header.
                p_br.BaseStream.Seek(block_address, SeekOrigin.Begin);
                bh.BlockID = p_br.ReadInt32();
                bh.NumBobs = p_br.ReadInt16();
                bh.FreeSpace = p_br.ReadInt16();
            }
            System.Threading.Monitor.Exit(p_br.BaseStream);

            return bh;
        }
        

        /// <summary>
        /// This function will search the index for a block and try to find it.
        /// </summary>
        /// <param name="k">Find a block with this blockID</param>
        /// <returns>the Block with blockID of k</returns>
        public Block LoadBlock(int k)
        {
            // Returns null when the key is not in the tree.
            IndexNode searched = _searchTree(p_root, k);

            if (searched == null)
                return null;

            for (int i = 1; i < (2 * p_minKeys); i++)
            {
                if (searched.GetKey(i) == k)
                {
                    // A block is read as Block.BlockSize bytes starting at the address stored for
                    // slot i.
                    byte[] blockBytes = new byte[Block.BlockSize];

                    System.Threading.Monitor.Enter(p_br.BaseStream);
                    {
                        p_br.BaseStream.Seek(searched.GetBlock(i), SeekOrigin.Begin);
                        p_br.Read(blockBytes, 0, Block.BlockSize);
                    }
                    System.Threading.Monitor.Exit(p_br.BaseStream);

                    return new Block(k, blockBytes);
                }
            }
            return null;
        }

        /// <summary>
        /// The recursive search function.
        /// </summary>
        /// <param name="x">Where in the tree to look for block k</param>
        /// <param name="k">The blockID of the block searched for</param>
        /// <returns>The node where the block is stored if found, else null</returns>
        private IndexNode _searchTree(IndexNode x, int k)
        {
            // find where the correct child needs to go
            int i = 1;
            // i stops at the first key not less than k. If that key is not k, child i covers the
            // range between keys i-1 and i, which is where k would be.
            while ((i <= x.NumKeys) && (k > x.GetKey(i)))
                i++;

            // we found it, return the block
            if ((i <= x.NumKeys) && (k == x.GetKey(i)))
            {
                return x;
            }
            else if (x.Leaf)
            {
                // if the current node is a leaf, then
                // the block is not in the index
                    return null;
            }
            else
            {
                // Read in the node and recurse
                IndexNode y = new IndexNode(p_minKeys);
                y.DiskAddress = x.GetChild(i);
                // Each level reads one node from disk; only p_root is kept in memory.
                y.LoadNodeFromDisk(p_br);
                return _searchTree(y, k);
            }
        }

        /// <summary>
        /// The public insert function.  
        /// </summary>
        /// <param name="k">The blockID of the block to create</param>
        public void Insert(int k)
        {
            IndexNode root = p_root;
            // A full root (2t-1 keys, e.g. 5 for t = 3) is split before inserting. The descent
            // then never meets a full node, and no split has to travel back up.
            if (root.NumKeys == (2 * p_minKeys) - 1)
            {
                IndexNode new_root = new IndexNode(p_minKeys);
                IndexNode swap = this.AllocateNode();

                // The old root's contents move to a newly appended address and a fresh node takes
                // ROOT, so the root stays at the fixed offset the constructor reads. _splitChild
                // writes the old root at its new address.
                root.DiskAddress = swap.DiskAddress;

                p_root = new_root;
                new_root.DiskAddress = ROOT;
                new_root.Leaf = false;
                new_root.NumKeys = 0;
                new_root.SetChild(1, root.DiskAddress);
                // _splitChild saves new_root at ROOT, the old root at its new address, and the new
                // sibling.
                this._splitChild(new_root, 1, root);
                this._insertNonFull(new_root, k);
                return;
            }
            this._insertNonFull(p_root, k);
        }

        /// <summary>
        /// The recursive insert function: inserts a block into node x of the index.
        /// </summary>
        /// <param name="x">The node where the blockID *will* be stored</param>
        /// <param name="k">The blockID of the block to create</param>
        private void _insertNonFull(IndexNode x, int k)
        {
            // Precondition: x is not full, so slot NumKeys + 1 exists for the shift below.
            int i = x.NumKeys;
            if (x.Leaf)
            {
                // Larger keys and their block addresses are shifted one slot right, starting from
                // the end, until the insertion slot is free.
                while (i >= 1 && k < x.GetKey(i))
                {
                    x.SetKey((i + 1), x.GetKey(i));
                    x.SetBlock((i + 1), x.GetBlock(i));
                    i--;
                }
                // Nothing checks for an existing key, so a duplicate ID is stored again with its
                // own newly appended block.
                x.SetKey((i + 1), k);

                // Create an empty Block to be filled later.
                x.SetBlock((i + 1), this._allocateBlock(k));
                
                x.NumKeys++;

                // The leaf is rewritten in place at its own DiskAddress.
                x.SaveNodeToDisk(p_bw);
            }
            else
            {
                while (i >= 1 && k < x.GetKey(i))
                    i--;

                // i becomes the child whose range holds k; child i lies between keys i-1 and i.
                i++;

                IndexNode y = new IndexNode(p_minKeys);
                y.DiskAddress = x.GetChild(i);
                y.LoadNodeFromDisk(p_br);

                // A full child is split before descending, so the recursive call always receives a
                // non-full node.
                if (y.NumKeys == (2 * p_minKeys) - 1)
                {
                    this._splitChild(x, i, y);
                    // After the split, the median sits at key i in x, and the keys above it moved
                    // to the new node at child i+1. Descend there when k is larger.
                    if (k > x.GetKey(i))
                    {
                        i++;
                        y = new IndexNode(p_minKeys);
                        y.DiskAddress = x.GetChild(i);
                        y.LoadNodeFromDisk(p_br);
                    }
                }
                this._insertNonFull(y, k);
            }
        }

        /// <summary>
        /// The split child operation from the book.
        /// </summary>
        /// <param name="x">The parent node we are splitting</param>
        /// <param name="i">the location of the child</param>
        /// <param name="y">the node we are splitting</param>
        private void _splitChild(IndexNode x, int i, IndexNode y)
        {
            // Split example with t = 3: full y holds keys 1..5. z gets keys 4..5 and, if internal,
            // children 4..6. Key 3 moves up into x at slot i, and y keeps keys 1..2. Precondition:
            // x is not full.
            IndexNode z = this.AllocateNode();
            z.Leaf = y.Leaf;
            z.NumKeys = p_minKeys - 1;
            for (int j = 1; j <= (p_minKeys - 1); j++)
            {
                z.SetKey(j, y.GetKey(j + p_minKeys));
                z.SetBlock(j, y.GetBlock(j + p_minKeys));
            }
            if (!y.Leaf)
            {
                for (int j = 1; j <= p_minKeys; j++)
                {
                    z.SetChild(j, y.GetChild(j + p_minKeys));
                }
            }
            y.NumKeys = (p_minKeys - 1);
            // x's children and then its keys are shifted right from the end, using NumKeys before
            // the increment, to open child slot i+1 and key slot i.
            for (int j = x.NumKeys + 1; j >= i + 1; j--)
            {
                x.SetChild((j + 1), x.GetChild(j));
            }
            x.SetChild((i + 1), z.DiskAddress);
            for (int j = x.NumKeys; j >= i; j--)
            {
                x.SetKey((j + 1), x.GetKey(j));
                x.SetBlock((j + 1), x.GetBlock(j));
            }
            x.SetKey(i, y.GetKey(p_minKeys));
            x.SetBlock(i, y.GetBlock(p_minKeys));
            x.NumKeys++;
            // All three nodes are written in place. y keeps its address; z got its address from
            // AllocateNode.
            x.SaveNodeToDisk(p_bw);
            y.SaveNodeToDisk(p_bw);
            z.SaveNodeToDisk(p_bw);
            return;
        }

        /// <summary>
        /// Find the largest node in the index.
        /// </summary>
        /// <param name="x">starting node</param>
        /// <returns>The largest node in the index</returns>
        private IndexNode _findLargest(IndexNode x)
        {
            IndexNode n = new IndexNode(p_minKeys);
            n.DiskAddress = x.DiskAddress;
            n.LoadNodeFromDisk(p_br);

            // Follows the last child (NumKeys + 1) down to the rightmost leaf. The start node is
            // reloaded into a new object, so x itself is not changed.
            while (!n.Leaf)
            {
                n.DiskAddress = n.GetChild(n.NumKeys + 1);
                n.LoadNodeFromDisk(p_br);
            }

            return n;
        }

        /// <summary>
        /// Find the smallest node in the index.
        /// </summary>
        /// <param name="x">starting node</param>
        /// <returns>the smallest node in the index</returns>
        private IndexNode _findSmallest(IndexNode x)
        {
            IndexNode n = new IndexNode(p_minKeys);
            n.DiskAddress = x.DiskAddress;
            n.LoadNodeFromDisk(p_br);

            // Follows child 1 down to the leftmost leaf, again without changing x.
            while (!n.Leaf)
            {
                n.DiskAddress = n.GetChild(1);
                n.LoadNodeFromDisk(p_br);
            }

            return n;
        }


    }
}
