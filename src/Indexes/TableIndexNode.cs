using System;
using DataUnits;
using StorageManager;

namespace Indexes {
	/**
	 * B-Tree Node class.  Each instance of TableIndexNode
	 * represents a node in the B-Tree.
	 */
	public class TableIndexNode {
		// Instance variables:
		private bool p_leaf;
		/// <summary>
		/// Stays -1 until the count is set or loaded. It is written as an Int16, so it must stay
		/// within short range.
		/// </summary>
		private int p_numKeys;
		private int[] p_keys;
		private DBAddress[] p_rows;
		private DBAddress[] p_children;
		private DBAddress p_address;
		private DBBinaryObject p_bytes;


		/*
		 * Constructor for creating a new empty node and allocating
		 * space for the KeyNodes.
		 */
		public TableIndexNode() {
			// A node holds up to 2*MinKeys-1 keys and rows and one more child. With MinKeys 3 that
			// is 5 keys, 5 rows and 6 children.
			int arrAmt = (TableIndex.MinKeys * 2) - 1;

			// Create & fill key container:
			p_keys = new int[arrAmt];

			// Create & fill row container:
			p_rows = new DBAddress[arrAmt];
			// Every slot gets its own DBAddress so that loading can fill each slot in place.
			for (int i = 0; i < arrAmt; i++)
				p_rows[i] = new DBAddress();


			/*
			 * Create & fill child node container:
			 */
			p_children = new DBAddress[arrAmt + 1];
			for (int i = 0; i < arrAmt + 1; i++)
				p_children[i] = new DBAddress();

			// Set numKeys to invalid/uninitialized val
			p_numKeys = -1;

			// Allocate space for serialized node representation:
			p_bytes = new DBBinaryObject(SerializedLength);
		}

		/*
		 * Number of bytes a serialized TableIndexNode
		 * takes up on disk.
		 *
		 * This is a property because it is dependant
		 * upon the size of the DataUnits.DBDataType types.
		 */
		public static short SerializedLength {
			// Layout: the leaf flag is at byte 0 and the key count at bytes 1-2, then keys, rows
			// and children in 4-byte slots. With MinKeys 3 that is 1 + 2 + 20 + 20 + 24 = 67
			// bytes. The sum is done in short, so it must stay below 32768.
			get {
				/*
				 * Get size of the number of allowed keys in this
				 * node:
				 */
				short keyByteLen = (short)(TableIndex.MinKeys * 2 - 1);
				keyByteLen *= 4; // bytes per int


				/*
				 * Get the size of the number of DBAddress's
				 * that this node tracks:
				 */
				short rowByteLen = (short)(TableIndex.MinKeys * 2 - 1);
				rowByteLen *= 4; // bytes per DBAddress


				/*
				 * Get the size of the number of children DBAddress's
				 * that this node tracks.
				 *
				 * Should be one more than p_keys in size
				 */
				short childByteLen = (short)(TableIndex.MinKeys * 2);
				childByteLen *= 4; // bytes per DBAddress


				/*
				 * Get the size of the size of the number of keys,
				 * which is an Int16:
				 */
				short numKeysByteLen = 2; // bytes per Int16


				// Get the size of the leaf
				short leafByteLen = 1; // byte per bool

				/*
				 * Return sum
				 */
				return (short)(leafByteLen +
				               childByteLen +
				               rowByteLen +
				               keyByteLen +
				               numKeysByteLen);
			}
		}

		/*
		 * Leaf flag property.
		 */
		public bool Leaf {
			get { return p_leaf; }
			set { p_leaf = value; }
		}

		/**
		 * Number of keys in node property.
		 */
		public int NumKeys {
			get { return p_numKeys; }
			set { p_numKeys = value; }
		}

		/**
		 * Sets child pointers.  Parameter i is offset + 1
		 * for compatibility with DBTables.pdf.
		 */
		public void SetChild(int i, DBAddress child) {
			// By specification, subtract 1 from i for 0-based indexing
			p_children[i - 1] = child;
		}
		/**
		 * @seeAlso DBTables.pdf specification for B-Tree
		 * @returns Child node pointer offset at i
		 */
		public DBAddress GetChild(int i) {
			// Indices are 1-based, so valid children run from 1 to NumKeys+1, and 0 throws
			// IndexOutOfRangeException.
			return p_children[i - 1];
		}

		/**
		 * Set key at offset i
		 */
		public void SetKey(int i, int k) {
			// Keys and rows are valid from 1 to NumKeys.
			p_keys[i - 1] = k;
		}
		/**
		 * Returns the key at the i offset
		 */
		public int GetKey(int i) {
			return p_keys[i - 1];
		}

		/**
		 * Set row at offset i
		 */
		public void SetRow(int i, DBAddress row) {
			p_rows[i - 1] = row;
		}
		/**
		 * Returns the row at i
		 */
		public DBAddress GetRow(int i) {
			return p_rows[i - 1];
		}


		/*
		 * Serializes this node into the class-
		 * level variable p_bytes.
		 */
		private void _serializeNode() {
			// Copy leaf flag to start of byte array:
			p_bytes.SetBytes(BitConverter.GetBytes(p_leaf), 0, 0, 1);

			// Set (2) bytes after that to contain the amount of keys:
			p_bytes.SetBytes(BitConverter.GetBytes((short)p_numKeys), 0, 1, 2);

			// Initialize 'lastPosition' (starting offset) to 3 (bool + Int 16):
			int lastPosition = 3;

			// Copy all of p_keys to the p_keys array in serialized node:
			for (int i = 0; i < p_keys.Length; i++) {
				// BitConverter uses the machine's byte order, so a file reads back correctly only
				// on a platform with the same endianness.
				p_bytes.SetBytes(BitConverter.GetBytes(p_keys[i]), 0, lastPosition, 4);
				lastPosition += 4;
			}

			// Copy all of p_rows to the p_rows array in serialized node:
			for (int i = 0; i < p_rows.Length; i++) {
				p_bytes.SetBytes(p_rows[i].Bytes, 0, lastPosition, p_rows[i].Length);
				lastPosition += 4;
			}


			/*
			 * Copy all of p_children array to the p_children array in
			 * serialized node:
			 */
			for (int i = 0; i < p_children.Length; i++) {
				p_bytes.SetBytes(p_children[i].Bytes, 0, lastPosition, p_children[i].Length);
				lastPosition += 4;
			}
		}

		/**
		 * Saves node to disk.
		 */
		public void SaveNodeToDisk(FileManager fm) {
			// Serialize
			_serializeNode();

			// Save the new node back to the disk at Address
			fm.UpdateBOB(p_address, p_bytes);
		}

		/**
		 * Loads node from disk, overwriting in-memory
		 * information with that found on the disk.
		 */
		public void LoadNodeFromDisk(FileManager fm) {
			// Get new bytes
			p_bytes = fm.GetBOB(p_address);

			// These offsets must stay in step with _serializeNode. Address must be set before
			// loading.
			p_leaf = BitConverter.ToBoolean(p_bytes.Bytes, 0);
			p_numKeys = BitConverter.ToInt16(p_bytes.Bytes, 1);

			// Initialize 3 here (boolean + Int16):
			int lastPosition = 3;

			// Copy all of serialized p_keys to deserialized p_keys array
			for (int i = 0; i < p_keys.Length; i++) {
				p_keys[i] = BitConverter.ToInt32(p_bytes.Bytes, lastPosition);
				lastPosition += 4;
			}

			// Copy all of serialized p_rows to deserialized p_rows array
			for (int i = 0; i < p_keys.Length; i++) {
				byte[] temp = new byte[p_rows[i].Length];
				Array.Copy(p_bytes.Bytes, lastPosition, temp, 0, 4);
				p_rows[i].SetBytes(temp, 0, 0, temp.Length);
				lastPosition += 4;
			}

			// Copy all of serialized p_children to deserialized p_children array
			for (int i = 0; i < p_keys.Length + 1; i++) {
				byte[] temp = p_children[i].Bytes;
				Array.Copy(p_bytes.Bytes, lastPosition, temp, 0, 4);
				p_children[i].SetBytes(temp, 0, 0, temp.Length);
				lastPosition += 4;
			}
		}

		/*
		 * Address of this node property.
		 */
		public DBAddress Address {
			get { return p_address; }
			set { p_address = value; }
		}

		/*
		 * Serialized node representation property.
		 */
		public DBBinaryObject Serialized {
			get {
				// This re-serializes on every read, so the bytes reflect the current fields. The
				// internal buffer itself is returned.
				_serializeNode();

				return p_bytes;
			}
		}
	}
}
