using System;
using System.IO;
using DataUnits;
using FileCache;
using System.Threading;
using System.Collections;

namespace FileIndex
{
	/// <summary>
	/// B-tree of int keys kept in one file; each key is stored with the file offset of its data
	/// block. Only the root stays in memory, and every other node is read from disk as the tree is
	/// walked.
	/// </summary>
	public class Index
	{
		// parameters of the B-Tree
		private const short ROOT = 64;			// The root of the b-tree points to this disk block
		private const short BLOCK_SIZE = 8192;	// default block size

		// private variables that keep track of the b-tree system
		// to the outside world the b-tree looks like one piece but in reality it is located in a binary file on disk
		// the process of reading and writing to it is done with seeks
		private IndexNode p_root;
		private int p_minKeys;

		private FileStream p_fs;
		private BinaryReader p_br;
		private BinaryWriter p_bw;

		/// <summary>
		/// File layout: minKeys is written as a short at offset 0 and padded with zeros up to ROOT,
		/// where the empty root leaf is written. Blocks and further nodes are later appended at the
		/// end of the file.
		/// </summary>
		public static void CreateTree(short minKeys, string filePath, string fileName)
		{
			// initialize the index with an empty index.
			IndexNode n = new IndexNode(minKeys);
			n.Leaf=true;
			n.NumKeys=0;

			FileStream fs = new FileStream(filePath + fileName, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);

			bw.Write(minKeys);
			byte b = 0;
			// 2 bytes for minKeys plus 62 padding bytes = 64 = ROOT. If ROOT changes, this count
			// must change with it.
			for (int i=0; i<62; i++) // Pad Root Address
			{ bw.Write(b); }

			n.DiskAddress = ROOT;
			n.SaveNodeToDisk(bw);

			bw.Close();
			fs.Close();
		}

		/// <summary>
		/// Waits for queued writes to drain, polling every 400 ms. It then clears m_running and
		/// sleeps longer than the worker's 15 ms idle wait, so the loop can exit before the streams
		/// are closed.
		/// </summary>
		public void Close()
		{
			Console.Write("Shutting down");
			while (m_ChangeQueue.Count > 0) 
			{
				Console.Write(".");
				Thread.Sleep(400);
			}
			m_running = false;
			Thread.Sleep(1000);

			p_br.Close();
			p_bw.Close();
			p_fs.Close();
		}

		/// <summary>
		/// Gets/Sets property
		/// </summary>
		private bool m_running;
		public bool Running
		{
			get {return m_running;}
			set {m_running = value;}
		}

		/// <summary>
		/// Producers enqueue from other threads while _processChanges dequeues, so the queue is
		/// wrapped with Queue.Synchronized.
		/// </summary>
		private Queue m_ChangeQueue = Queue.Synchronized(new Queue());
		private Queue m_queue;
		public void AddToChangeQueue(Block block)
		{
			m_ChangeQueue.Enqueue(block);
		}

		/// <summary>
		/// Worker loop: writes each queued block over the data offset that the tree records for its
		/// BlockID. It runs until m_running is cleared.
		/// </summary>
		private void _processChanges()
		{
			Block block;
			IndexNode node;
			int index;

			while (m_running == true)
			{
				while (m_ChangeQueue.Count > 0)
				{
					block = (Block)m_ChangeQueue.Dequeue();
					node = _searchTree(p_root, block.BlockID);
					// The key may not be in the tree yet. Keep searching every 5 ms until another
					// thread has inserted it.
					while (node == null)
					{
						node = _searchTree(p_root, block.BlockID);
						Thread.Sleep(5);
					}
					index = 1;
					// Key slots are 1-based. This scan relies on the node returned by the search
					// holding BlockID.
					while (node.GetKey(index) < block.BlockID) {index++;}
					// Seek and write must stay under one lock on the stream, so that no other
					// thread moves the position between them.
					Monitor.Enter(p_bw.BaseStream);
					p_bw.BaseStream.Seek(node.GetBlock(index), SeekOrigin.Begin);
					p_bw.Write(block.Bytes);
					Monitor.Exit(p_bw.BaseStream);
				}

				Thread.Sleep(15);
			}
		}

		/// <summary>
		/// Appends an empty node image at the end of the file; the file length at that moment
		/// becomes its address. Holding the lock keeps two allocations from getting the same
		/// address.
		/// </summary>
		public IndexNode AllocateNode()
		{
			IndexNode n = new IndexNode(p_minKeys);
			Monitor.Enter(p_bw.BaseStream);
			p_bw.BaseStream.Seek(0, SeekOrigin.End);
			n.DiskAddress = p_bw.BaseStream.Position;
			n.SaveNodeToDisk(p_bw);
			Monitor.Exit(p_bw.BaseStream);
			return n;
		}

		/// <summary>
		/// Appends a freshly formatted Block.BlockSize-byte block at the end of the file and
		/// returns its offset, which is stored beside key blockID.
		/// </summary>
		private long _allocateBlock(int blockID)
		{
			// add the index key and find an empty data block for it
			Block block;
			block = Block.CreateEmptyBlock(blockID);
			// now write the block to file end.
			long position;
			Monitor.Enter(p_bw.BaseStream);
			p_bw.BaseStream.Seek(0, SeekOrigin.End);
			position = p_bw.BaseStream.Position;
			p_bw.Write(block.Bytes);
			Monitor.Exit(p_bw.BaseStream);
			return position;
		}

		/// <summary>
		/// search for an int in the b-tree
		/// </summary>
		/// <param name="k"></param>
		/// <returns></returns>
		public IndexNode SearchTree(int k)
		{
			return _searchTree(p_root, k);
		}

		/// <summary>
		/// search for an int in the b-tree
		/// </summary>
		/// <param name="x"></param>
		/// <param name="k"></param>
		/// <returns></returns>
		public IndexNode SearchTree(IndexNode x, int k)
		{
			return _searchTree(x, k);
		}

		/// <summary>
		/// looks at the past inserted data and returns the highest key
		/// </summary>
		public int HighBlock
		{
			// Follows the rightmost child down to a leaf, whose last key is the largest. An empty
			// tree (root leaf with 0 keys) gives 0.
			get 
			{
				IndexNode node = _findLargest(p_root);
				if (node.NumKeys==0)
					return 0;
				return node.GetKey(node.NumKeys);
			}
		}

		/// <summary>
		/// this function will find the index that has space for the Database Object. It will return -1 if none are found.
		/// </summary>
		/// <param name="bob"></param>
		/// <param name="fc"></param>
		/// <returns></returns>
		public int FindFreeSpaceOnDrive(DBBinaryObject bob, FileCache.Cache fc)
		{
			return _findFreeSpace(p_root, bob.Length, fc);
		}

		/// <summary>
		/// this function will find the index that has space for the Database Object. It will return -1 if none are found.
		/// </summary>
		/// <param name="n"></param>
		/// <param name="space_needed"></param>
		/// <param name="fc"></param>
		/// <returns></returns>
		private int _findFreeSpace(IndexNode n, int space_needed, FileCache.Cache fc)
		{
			int index=-1;
			int i=1;
			BlockHeader head;
			IndexNode n2;

			if (n.Leaf == true)
			{
				for (i = 1; i <= n.NumKeys; i++)
				{
					head = _readBlockHeader(n.GetBlock(i));

					if ((head.FreeSpace >= space_needed) && !fc.IsKeyInCache(head.BlockID))
						return head.BlockID;
				}
				return index;
			}

			while (i <= n.NumKeys)
			{
				head = _readBlockHeader(n.GetBlock(i));

				if ((head.FreeSpace >= space_needed) && !fc.IsKeyInCache(head.BlockID))
					return head.BlockID;

				n2 = new IndexNode(p_minKeys);
				n2.DiskAddress = n.GetChild(i);
				n2.LoadNodeFromDisk(p_br);

				index = _findFreeSpace(n2, space_needed, fc);
				if (index > -1)
					return index;

				i++;
			}

			// After the loop i == NumKeys + 1, so this searches the rightmost child.
			n2 = new IndexNode(p_minKeys);
			n2.DiskAddress = n.GetChild(i);
			n2.LoadNodeFromDisk(p_br);

			index = _findFreeSpace(n2, space_needed, fc);
			if (index > -1)
				return index;

			return index;
		}

		/// <summary>
		/// This function moved the stack pointer to the block address, reads in the block ID, how many bobs and the freespace.
		/// </summary>
		/// <param name="block_address"></param>
		/// <returns></returns>
		private BlockHeader _readBlockHeader(long block_address)
		{
			// Reads only the first 8 bytes, which must match Block's header: int32 id at 0, int16
			// count at 4, int16 free space at 6.
			BlockHeader b = new BlockHeader();

			Monitor.Enter(p_br.BaseStream);
			p_br.BaseStream.Seek(block_address, SeekOrigin.Begin);
			b.BlockID = p_br.ReadInt32();
			b.NumBobs = p_br.ReadInt16();
			b.FreeSpace = p_br.ReadInt16();
			Monitor.Exit(p_br.BaseStream);
			return b;
		}

		/// <summary>
		/// search for an int in the b-tree, returns a datablock
		/// </summary>
		/// <param name="k"></param>
		/// <returns></returns>
		public Block LoadBlock(int k)
		{
			IndexNode n = _searchTree(p_root, k);
			if (n == null)
				return null;

			// Checks every key slot of the returned node, i = 1 .. 2*minKeys-1.
			for (int i=1; i<(p_minKeys*2); i++)
			{
				if (n.GetKey(i)==k)
				{
					byte[] b = new Byte[Block.BlockSize];
					Monitor.Enter(p_br.BaseStream);
					p_br.BaseStream.Seek(n.GetBlock(i), SeekOrigin.Begin);
					p_br.Read(b, 0, Block.BlockSize);
					Monitor.Exit(p_br.BaseStream);
					return new Block(k, b);
				}
			}
			return null;
		}

		// private version of search that recursively is called
		private IndexNode _searchTree(IndexNode x, int k)
		{
			// Returns the node holding k, not the slot, or null once a leaf has no match. Each
			// level down loads one node from disk.
			int i=1;			
			while ((i <= x.NumKeys) && (k > x.GetKey(i))) {i++;}
			if ((i <= x.NumKeys) && (k == x.GetKey(i))) {return x;}
			if (x.Leaf==true) {return null;}
			IndexNode n = new IndexNode(p_minKeys);
			n.DiskAddress = x.GetChild(i);
			n.LoadNodeFromDisk(p_br);
			return _searchTree(n, k);
		}

		public void Insert(int k)
		{
			IndexNode r = p_root;
			// When the root is full (2t-1 keys), the old root moves to a newly allocated address
			// and the new root takes the fixed ROOT offset. This keeps the root always at offset
			// 64. _splitChild saves r at its new address.
			if (r.NumKeys == 2*p_minKeys-1)
			{
				IndexNode s = new IndexNode(p_minKeys);
				// tempNode is used only to reserve an address for the old root.
				IndexNode tempNode = AllocateNode();
				r.DiskAddress = tempNode.DiskAddress;
				p_root = s;
				s.DiskAddress = ROOT;
				s.Leaf = false;
				s.NumKeys = 0;
				s.SetChild(1, r.DiskAddress);
				_splitChild(s, 1, r);
				_insertNonFull(s, k);
			}
			else
				_insertNonFull(p_root, k);
		}

		/// <summary>
		/// Precondition: x has fewer than 2*minKeys-1 keys. An equal key is not rejected; it goes
		/// after the existing one with a new data block.
		/// </summary>
		private void _insertNonFull(IndexNode x, int k)
		{
			int i = x.NumKeys;
			if (x.Leaf==true)
			{
				while ((i>=1) && (k < x.GetKey(i)))
				{
					x.SetKey(i+1, x.GetKey(i));
					x.SetBlock(i+1, x.GetBlock(i));
					i--;
				}
				x.SetKey(i+1, k);
				x.SetBlock(i+1, _allocateBlock(k));
				x.NumKeys+=1;
				x.SaveNodeToDisk(p_bw);
			}
			else
			{
				while ((i>=1) && (k < x.GetKey(i))) i--;
				i++;
				IndexNode n = new IndexNode(p_minKeys);
				n.DiskAddress = x.GetChild(i);
				n.LoadNodeFromDisk(p_br);
				// A full child is split before descending into it. The median moves up into x at
				// slot i, and if k is larger, the walk continues into the new right sibling.
				if (n.NumKeys == 2*p_minKeys-1)
				{
					_splitChild(x, i, n);
					if (k > x.GetKey(i))
					{
						i++;
						n = new IndexNode(p_minKeys);
						n.DiskAddress = x.GetChild(i);
						n.LoadNodeFromDisk(p_br);
					}  // end if outer
				}      // end if inner
				_insertNonFull(n, k);
			}
			
		}

		/// <summary>
		/// y is the full i-th child of x. Example with minKeys = 3: y holds 5 keys; keys 4-5 move
		/// to the new node z, key 3 (with its block) rises into x at i, and y keeps keys 1-2.
		/// </summary>
		private void _splitChild( IndexNode x, int i, IndexNode y)
		{
			IndexNode z = AllocateNode();
			z.Leaf = y.Leaf;
			z.NumKeys = p_minKeys-1;
			for (int j=1; j<=(p_minKeys-1); j++)
			{
				z.SetKey(j, y.GetKey(j+p_minKeys));
				z.SetBlock(j, y.GetBlock(j+p_minKeys));
			}
			if (y.Leaf==false)
			{
				for (int j=1; j<=p_minKeys; j++)
				{
					z.SetChild(j, y.GetChild(j+p_minKeys));
				}
			}
			y.NumKeys = p_minKeys-1;
			// Children are shifted starting from the right end, so no entry is overwritten before
			// it has been moved.
			for (int j=(x.NumKeys+1); j>=(i+1); j--)
			{
				x.SetChild(j+1, x.GetChild(j));
			}
			x.SetChild(i+1, z.DiskAddress);
			for (int j=x.NumKeys; j>=i; j--)
			{
				x.SetKey(j+1, x.GetKey(j));
				x.SetBlock(j+1, x.GetBlock(j));
			}
			x.SetKey(i, y.GetKey(p_minKeys));
			x.SetBlock(i, y.GetBlock(p_minKeys));
			x.NumKeys+=1;
			x.SaveNodeToDisk(p_bw);
			y.SaveNodeToDisk(p_bw);
			z.SaveNodeToDisk(p_bw);
		}

		/// <summary>
		/// Starts from x's on-disk image at x.DiskAddress, not from the in-memory copy.
		/// </summary>
		private IndexNode _findLargest(IndexNode x)
		{
			IndexNode n = new IndexNode(p_minKeys);
			n.DiskAddress = x.DiskAddress;
			n.LoadNodeFromDisk(p_br);

			while (n.Leaf==false)
			{
				n.DiskAddress = n.GetChild(n.NumKeys+1);
				n.LoadNodeFromDisk(p_br);
			}

			return n;
		}

		private IndexNode _findSmallest(IndexNode x)
		{
			IndexNode n = new IndexNode(p_minKeys);
			n.DiskAddress = x.DiskAddress;
			n.LoadNodeFromDisk(p_br);

			while (n.Leaf==false)
			{
				n.DiskAddress = n.GetChild(1);
				n.LoadNodeFromDisk(p_br);
			}

			return n;
		}

	} // end class index
}
