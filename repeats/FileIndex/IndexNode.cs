/*
 * Holds one B-tree node in memory with fixed-size key, block-address and child arrays sized from
 * minKeys, and reads or writes it as a fixed-length record at DiskAddress in the index file.
 * Callers set DiskAddress before calling LoadNodeFromDisk or SaveNodeToDisk, and both lock the
 * base stream around their seek and read or write.
 */
using System.IO;
using System.Threading;

namespace FileIndex
{
	/// <summary>
	/// the index node class represents the list, and is the 
	/// basis for the b-tree
	/// </summary>
	public class IndexNode
	{
		private bool p_leaf;
		private int p_numKeys;

		private int[] p_keys;
		private long[] p_block;
		private long[] p_children;
		private long p_diskAddress;

		public IndexNode(int minKeys)
		{
			// Capacity is 2*minKeys-1 keys and one more child; with minKeys 3 that is 5 keys and 6
			// children.
			int indexSize = ((minKeys*2)-1);

			p_keys = new int[indexSize];
			p_block = new long[indexSize];
			p_children = new long[indexSize+1];
			// Stays -1 until NumKeys is assigned or loaded from disk.
			p_numKeys = -1;
		}

		public bool Leaf
		{
			get {return p_leaf;}
			set {p_leaf=value;}
		}

		public int NumKeys
		{
			get {return p_numKeys;}
			set {p_numKeys=value;}
		}

		// functions to set and get the key/block/children pairs

		public void SetChild(int i, long child)
		{
			// The accessors take 1-based positions, so 0 or capacity+1 throws
			// IndexOutOfRangeException.
			p_children[i-1]=child;
		}

		public long GetChild(int i)
		{
			return p_children[i-1];
		}

		public void SetKey(int i, int k)
		{
			p_keys[i-1]=k;
		}

		public int GetKey(int i)
		{
			return p_keys[i-1];
		}

		public long GetBlock(int i)
		{
			return p_block[i-1];
		}

		public void SetBlock(int i, long block_address)
		{
			p_block[i-1]=block_address;
		}

		public void SaveNodeToDisk(BinaryWriter bw)
		{
			Monitor.Enter(bw.BaseStream);
			// seek to the proper location
			bw.BaseStream.Seek(p_diskAddress, SeekOrigin.Begin);

			bw.Write(p_leaf);
			bw.Write((short)p_numKeys);

			// Every slot is written, used or not, so each record has the same length: with minKeys
			// 3, 1+2+5*12+6*4 = 87 bytes.
			for (int i = 0; i < p_keys.Length; i++)
			{
				bw.Write(p_keys[i]);
				bw.Write(p_block[i]);
			}
			for (int i = 0; i < p_children.Length; i++)
			{
				// Each child address is written in four bytes and read back with ReadInt32.
				bw.Write((int)p_children[i]);
			}
			Monitor.Exit(bw.BaseStream);
		}

		public void LoadNodeFromDisk(BinaryReader br)
		{
			lock (br.BaseStream)
			{
				br.BaseStream.Seek(p_diskAddress, SeekOrigin.Begin);

				p_leaf=br.ReadBoolean();
				p_numKeys=br.ReadInt16();

				for (int i = 0; i < p_keys.Length; i++)
				{
					p_keys[i] = br.ReadInt32();
					p_block[i] = br.ReadInt64();
				}

				for (int i = 0; i < p_children.Length; i++)
				{
					p_children[i]=br.ReadInt32();
				}
			}
		}

		public long DiskAddress
		{
			get {return p_diskAddress;}
			set {p_diskAddress=value;}
		}

	} // end class index node
}
