using System;
using DataUnits;
using StorageManager;

namespace Indexes {

	/**
	 * B-Tree index class.
	 */
	public class TableIndex {

		// Instance variables:
		private TableIndexNode p_root;
		private int p_minKeys;
		private FileManager p_fm;
		/// <summary>
		/// Address of this tree's root node. Splits and merges keep the root at this address, so it
		/// can always be reloaded from here.
		/// </summary>
		private DBAddress ROOT;


		// Constructor:
		public TableIndex(FileManager fm, DBAddress tree_root) {
			p_fm = fm;
			// MinKeys is fixed at 20, so a node holds 19 to 39 keys (the root may hold fewer) and
			// up to 40 children.
			p_minKeys = MinKeys;

			// GMBTW (Gotta Make it Better Than Working)
			ROOT = tree_root;

			TableIndexNode x = new TableIndexNode();
			x.Address = ROOT;

			// Here we are loading the root node
			//  x from disk.  Operations on root are
			//  then performed on p_root.  This is
			//  clearer than just saying x = _root.
			x.LoadNodeFromDisk(p_fm);
			p_root = x;
		}

		/// <returns>Address of index file header.</returns>
		public static DBAddress CreateIndex(FileManager fm) {
			TableIndexNode x = new TableIndexNode();
			// InsertBOB is called first to reserve an address. The node is then filled in and
			// saved to that same address. The constructor and the tree_root overloads take the
			// returned address.
			x.Address = fm.InsertBOB(x.Serialized);

			x.Leaf = true;
			x.NumKeys = 0;

			x.SaveNodeToDisk(fm);

			return x.Address;
		}


		/**
		 * Returns the minimum keys per node used
		 * when this TableIndex instance was constructed.
		 */
		public static int MinKeys {
			get { return 20; }
		}

		/**
		 * Returns the root node of this B-Tree.
		 */
		public TableIndexNode Root {
			get { return p_root; }
		}

		/**
		 * Returns the highest value in the index.
		 */
		public int HighValue() {
			// Return 0 if there are no nodes in the tree
			if (p_root.NumKeys == 0)
				return 0;

			// Find the largest node
			TableIndexNode node = _findLargest(p_root);

			// Return the key in the highest position
			return node.GetKey(node.NumKeys);
		}

		/**
		 * Returns the highest value in the index.<br><br>
		 * <b>NOTE: Returns -1 if no nodes exist</b>
		 */
		public int HighValue(DBAddress tree_root) {
			// An empty tree gives -1 here, not the 0 that HighValue() returns.
			TableIndexNode x = new TableIndexNode();
			x.Address = tree_root;
			x.LoadNodeFromDisk(p_fm);

			// Return -1 if there are no nodes in the tree
			if (x.NumKeys == 0)
				return -1;

			// Find the largest node
			TableIndexNode node = _findLargest(x);

			// Return the key in the highest position
			return node.GetKey(node.NumKeys);
		}

		/**
		 * Allocate a new TableIndexNode.
		 */
		public TableIndexNode AllocateNode() {
			TableIndexNode x = new TableIndexNode();
			// Storing a serialized empty node reserves its address. Callers overwrite the contents
			// later with SaveNodeToDisk.
			x.Address = p_fm.InsertBOB(x.Serialized);
			return x;
		}


		public DBAddress FindRowAddress(int key) {
			/*
			 * First, search for the correct leaf node.
			 */
			TableIndexNode correct = SearchTree(key);
			// Throws when the key is absent, whereas SearchTree(DBAddress, int) returns null.
			if (correct == null)
				throw new Exception("Key " + key + " not found in index.");
			else {
				/*
				 * Now that we have the leaf node, scan its keys to find
				 * which one is the right one (this is slow, but necessary
				 * to find exactly which key we wanted).
				 */
				int index = 1;
				// The node is known to contain key, so the scan stops on it; the NumKeys bound
				// keeps index in range.
				while (index < correct.NumKeys && correct.GetKey(index) < key)
					index++;

				// Return the corresponding row DBAddress
				return correct.GetRow(index);
			}
		}


		/// <summary>
		/// Scan B-Tree, comparing its keys to k.
		/// </summary>
		/// <returns>The node containing k, or null.</returns>
		public TableIndexNode SearchTree(int k) {
			return _searchTree(p_root, k);
		}

		/// <summary>
		/// Scan B-Tree, comparing its keys to k.
		/// </summary>
		/// <returns>DBAddress of selected row, if any.</returns>
		public DBAddress SearchTree(DBAddress root_address, int k) {
			TableIndexNode n = new TableIndexNode();
			n.Address = root_address;
			n.LoadNodeFromDisk(p_fm);

			TableIndexNode correct_node = _searchTree(n, k);
			// A null return means the key is not in the tree rooted at root_address.
			if (correct_node != null)
				for (int i = 1; i <= correct_node.NumKeys; i++)
					if (correct_node.GetKey(i) == k)
						return correct_node.GetRow(i);

			// Not found...
			return null;
		}

		/// <summary>
		/// Scan TableIndex tree, comparing integer keys.
		/// </summary>
		/// <returns>The node in which key k resides, or null.</returns>
		private TableIndexNode _searchTree(TableIndexNode x, int k) {
			int i = 1;
			// i stops at the first key not less than k. Otherwise child i covers the range in
			// which k would lie.
			while (i <= x.NumKeys && k > x.GetKey(i))
				i++;

			// Check if key found
			if (i <= x.NumKeys && k == x.GetKey(i))
				return x;

			// Return null if we are at a leaf node.
			if (x.Leaf)
				return null;
			else {
				TableIndexNode node = new TableIndexNode();
				node.Address = x.GetChild(i);
				node.LoadNodeFromDisk(p_fm);

				return _searchTree(node, k);
			}
		}


		public void Insert(int k, DBAddress row_address) {
			_insert(k, ROOT, row_address);
		}
		public void Insert(int k, DBAddress tree_root, DBAddress row_address) {
			_insert(k, tree_root, row_address);
		}


		private void _insert(int k, DBAddress tree_root, DBAddress row_address) {
			// Load the root node
			TableIndexNode root_node = new TableIndexNode();
			root_node.Address = tree_root;
			root_node.LoadNodeFromDisk(p_fm);

			// Check if root node is full
			if (root_node.NumKeys == (2 * p_minKeys) - 1) {
				TableIndexNode o_root = new TableIndexNode();
				TableIndexNode split_child = AllocateNode();
				// The old root's contents move to a newly allocated address and o_root takes
				// tree_root, so holders of tree_root still reach the root. _splitChild writes both
				// nodes.
				root_node.Address = split_child.Address;

				// Only the main tree's cached root is replaced; other trees are reloaded from
				// tree_root on each call.
				if (tree_root == ROOT)
					p_root = o_root;
				o_root.Address = tree_root; //GMBTW

				o_root.Leaf = false;
				o_root.NumKeys = 0;
				o_root.SetChild(1, root_node.Address);
				_splitChild(o_root, 1, root_node);
				_insertNonFull(o_root, k, row_address);
			}
			else
				_insertNonFull(tree_root == ROOT ? p_root : root_node, k, row_address);
		}

		private void _insertNonFull(TableIndexNode x, int k, DBAddress row_address) {
			// Precondition: x is not full, so slot NumKeys + 1 exists.
			int i = x.NumKeys;

			/*
			 * If leaf node, insert the new key in this node
			 * and write this node back to disk
			 */
			if (x.Leaf) {
				while (i >= 1 && k < x.GetKey(i)) {
					x.SetKey(i + 1, x.GetKey(i));
					x.SetRow(i + 1, x.GetRow(i));
					i--;
				}

				x.SetKey(i + 1, k);
				x.SetRow(i + 1, row_address);
				x.NumKeys++;
				x.SaveNodeToDisk(p_fm);
			}

			/*
			 * If node is not a leaf, move down the tree in loop
			 * until we find the leaf node to insert our new key in
			 */
			else {
				while (i >= 1 && k < x.GetKey(i))
					i--;

				// Increment, complies with B-Tree rule
				i++;

				// Must use some temporary nodes:
				TableIndexNode child = new TableIndexNode();
				child.Address = x.GetChild(i);
				child.LoadNodeFromDisk(p_fm);

				// A full child is split before descending, so the recursion never receives a full
				// node. If k is above the promoted median, it belongs in the new right node.
				if (child.NumKeys == (2 * p_minKeys) - 1) {
					_splitChild(x, i, child);

					if (k > x.GetKey(i)) {
						// Again:  Incrementing required!
						i++;

						// set child again
						child = new TableIndexNode();
						child.Address = x.GetChild(i);
						child.LoadNodeFromDisk(p_fm);
					}
				}

				_insertNonFull(child, k, row_address);
			}
		}

		/*
		 * This will be called on a full node.  i is the
		 * index of the child node in question.  y is the
		 * node actually being split.
		 */
		private void _splitChild(TableIndexNode x, int i, TableIndexNode y) {
			// Our new node, z
			TableIndexNode z = AllocateNode();
			// Split with t = 20: y keeps keys 1..19, key 20 moves up into x at slot i, and keys
			// 21..39 move to z along with children 21..40.
			z.Leaf = y.Leaf;
			z.NumKeys = p_minKeys - 1;

			// Copy last down.minKeys - 1 keys & rows to z from y
			for (int j = 1; j <= p_minKeys - 1; j++) {
				z.SetKey(j, y.GetKey(j + p_minKeys));
				z.SetRow(j, y.GetRow(j + p_minKeys));
			}


			// Move child nodes to z if y is not a leaf
			if (!y.Leaf)
				for (int j = 1; j <= p_minKeys; j++)
					z.SetChild(j, y.GetChild(j + p_minKeys));

			y.NumKeys = p_minKeys - 1;

			// The shift uses x's NumKeys before it is incremented below.
			for (int j = x.NumKeys + 1; j >= i + 1; j--)
				x.SetChild(j + 1, x.GetChild(j));

			x.SetChild(i + 1, z.Address);

			for (int j = x.NumKeys; j >= i; j--) {
				x.SetKey(j + 1, x.GetKey(j));
				x.SetRow(j + 1, x.GetRow(j));
			}

			// Move median key to x
			x.SetKey(i, y.GetKey(p_minKeys));
			x.SetRow(i, y.GetRow(p_minKeys));
			x.NumKeys++;

			// Write changes back to disk
			x.SaveNodeToDisk(p_fm);
			y.SaveNodeToDisk(p_fm);
			z.SaveNodeToDisk(p_fm);
		}

		/*
		 * Recursively descend a tree to find its
		 * largest leaf node.
		 */
		private TableIndexNode _findLargest(TableIndexNode x) {
			TableIndexNode node = new TableIndexNode();
			node.Address = x.Address;
			node.LoadNodeFromDisk(p_fm);

			while (!node.Leaf) {
				node.Address = node.GetChild(node.NumKeys + 1);
				node.LoadNodeFromDisk(p_fm);
			}

			return node;
		}

		/*
		 * Recursively descend a tree to find its
		 * smallest leaf node.
		 */
		private TableIndexNode _findSmallest(TableIndexNode x) {
			TableIndexNode node = new TableIndexNode();
			node.Address = x.Address;
			node.LoadNodeFromDisk(p_fm);

			while (!node.Leaf) {
				node.Address = node.GetChild(1);
				node.LoadNodeFromDisk(p_fm);
			}

			return node;
		}


		/*
		 * Yup, this delete sucker is kind of complicated (like B-Trees).
		 */
		public bool Delete(int k) {
			return _delete(p_root, k);
		}
		/// <summary>
		/// Deletion makes a single downward pass. Before descending into a child, it ensures the
		/// child has at least t keys, so removing from a leaf never leaves that leaf below t-1 keys
		/// (the root excepted).
		/// </summary>
		private bool _delete(TableIndexNode x, int k) {
			// Case 1:  Leaf (start 1 from end since no 0 index)
			if (x.Leaf) {
				// In a leaf, k is found by scanning down from the last key, and later keys are
				// then shifted left over it. Returns false when k is not in the leaf.
				int i = x.NumKeys;


				// Let's move forward until we reach the correct key location
				while (i > 1 && k < x.GetKey(i))
					i--;

				// Return false if key not found
				if (x.GetKey(i) != k)
					return false;

				// Remove key
				while (i < x.NumKeys) {
					x.SetKey(i, x.GetKey(i + 1));
					x.SetRow(i, x.GetRow(i + 1));
					i++;
				}
				x.NumKeys--;

				// Save node back to disk
				x.SaveNodeToDisk(p_fm);
			}

			// Not a leaf
			else {
				// i stops at the first key >= k, or at NumKeys + 1 when k is above every key. z is
				// that key, or -1 in the second case.
				int i = x.NumKeys + 1;
				while (i > 1 && k <= x.GetKey(i - 1))
					i--;

				int z;
				if (i != x.NumKeys + 1)
					z = x.GetKey(i);
				else
					z = -1;

				/*
				 * Case 2:  Internal node z actually contains key k.
				 *
				 * Sub case 2a:  Left child of z (the child lying to the left of k)
				 * has more than p_minimum_keys keys.
				 */
				if (z == k) {
					// k sits at slot i of this internal node. Its left subtree is child i and its
					// right subtree is child i+1.
					TableIndexNode child_left = new TableIndexNode();
					child_left.Address = x.GetChild(i);
					child_left.LoadNodeFromDisk(p_fm);
					// Sub case 2a --> Left child has enough keys to take another
					if (child_left.NumKeys >= p_minKeys) {
						// Find largest child of left_child
						TableIndexNode ch_largest = _findLargest(child_left);

						// Take the largest node found and move it into our
						// position.
						int al = ch_largest.GetKey(ch_largest.NumKeys);
						DBAddress br = ch_largest.GetRow(ch_largest.NumKeys);
						// The predecessor (largest key of the left subtree) replaces k here. It is
						// then deleted from the left child, which has at least t keys, so the
						// descent keeps the minimum.
						x.SetKey(i, al);
						x.SetRow(i, br);

						// Write changes back to disk
						x.SaveNodeToDisk(p_fm);

						// Delete new x key from child_left node
						_delete(child_left, al);
					}
					// Sub case 2b --> Right child has enough nodes
					else {
						TableIndexNode child_right = new TableIndexNode();
						child_right.Address = x.GetChild(i + 1);
						child_right.LoadNodeFromDisk(p_fm);
						if (child_right.NumKeys >= p_minKeys) {
							// Find the smallest key in the right_child
							TableIndexNode ch_smallest = _findSmallest(child_right);

							// Copy it to child_right[i]
							int ar = ch_smallest.GetKey(1);
							DBAddress bs = ch_smallest.GetRow(1);
							// Same steps with the successor, the smallest key of the right
							// subtree.
							x.SetKey(i, ar);
							x.SetRow(i, bs);

							// Write changes back to disk
							x.SaveNodeToDisk(p_fm);

							// Delete new x key from right_child node
							_delete(child_right, ar);
						}
						// Sub case 2c --> We must merge
						else {
							// The left_child now receives key k
							child_left.SetKey(p_minKeys, k);
							// Both children have t-1 keys, so they merge. The left child gets k at
							// slot t, then the right child's t-1 keys at t+1..2t-1 and its t
							// children at t+1..2t. With t = 20 that is 19 + 1 + 19 = 39 keys. k is
							// then deleted from the merged node.
							child_left.SetRow(p_minKeys, x.GetRow(i));

							// Move keys left
							for (int j = i; j < x.NumKeys; j++) {
								x.SetKey(j, x.GetKey(j + 1));
								x.SetRow(j, x.GetRow(j + 1));
							}

							// Move child nodes left
							for (int j = i + 1; j < x.NumKeys + 1; j++)
								x.SetChild(j, x.GetChild(j + 1));

							x.NumKeys--;

							// Copy all keys from right_child to left_child
							for (int j = 1; j < p_minKeys; j++) {
								child_left.SetKey(j + p_minKeys, child_right.GetKey(j));
								child_left.SetRow(j + p_minKeys, child_right.GetRow(j));
							}
							// Copy children
							for (int j = 1; j < p_minKeys + 1; j++)
								child_left.SetChild(j + p_minKeys, child_right.GetChild(j));
							child_left.NumKeys = (2 * p_minKeys) - 1;

							/*
							 * Remove node if this node is empty (root when combined
							 * with a child).
							 */
							if (x.NumKeys == 0) {
								// A root that lost its last key is replaced by the merged child,
								// which takes over the ROOT address so the tree stays reachable
								// from there.
								if (x == p_root) {
									p_root = child_left;
									child_left.Address = ROOT;
								} else
									throw new Exception("B-Tree bug.");
							}

							// Write changes back to disk
							x.SaveNodeToDisk(p_fm);
							child_left.SaveNodeToDisk(p_fm);

							// Delete k from merged child
							_delete(child_left, k);
						}
					}
				}

				/*
				 * Case 3:  Key k does not exist in tree, is internal node.
				 * Merge or push down.
				 */
				else {
					// k is not in x; child i is the subtree that would hold it. A child with only
					// t-1 keys is first topped up by borrowing from a sibling (3a, 3b) or by
					// merging with one (3c).
					TableIndexNode child = new TableIndexNode();
					child.Address = x.GetChild(i);
					child.LoadNodeFromDisk(p_fm);

					// Case 3:  Merge or Push Down
					if (child.NumKeys == p_minKeys - 1) {
						// The following two vars hold the child's neighbors size (key count)
						int lsib_size = 0;
						// A size stays 0 when that sibling does not exist. So the first child
						// never borrows from the left, and the last child never borrows from the
						// right.
						int rsib_size = 0;

						// Fill in sizes (if necessary)
						if (i != 1) {
							TableIndexNode child_left = new TableIndexNode();
							child_left.Address = x.GetChild(i - 1);
							child_left.LoadNodeFromDisk(p_fm);
							lsib_size = child_left.NumKeys;
						}
						if (i != x.NumKeys + 1) {
							TableIndexNode child_right = new TableIndexNode();
							child_right.Address = x.GetChild(i + 1);
							child_right.LoadNodeFromDisk(p_fm);
							rsib_size = child_right.NumKeys;
						}

						// Case 3a
						if (lsib_size >= p_minKeys) {
							TableIndexNode lsib = new TableIndexNode();
							lsib.Address = x.GetChild(i - 1);
							lsib.LoadNodeFromDisk(p_fm);

							// Bring down largest from x to child
							int x_k = x.GetKey(i - 1);
							DBAddress x_r = x.GetRow(i - 1);

							// Rotate right: shift child's keys, rows and children one slot right
							// to free slot 1. Then pull x's key i-1 down into it, move the left
							// sibling's last child to child slot 1, and move the sibling's last
							// key up into x.
							for (int j = p_minKeys + 1; j > 1; j--) {
								child.SetKey(j, child.GetKey(j - 1));
								child.SetRow(j, child.GetRow(j - 1));
								child.SetChild(j, child.GetChild(j - 1));
							}

							child.SetKey(1, x_k);
							child.SetRow(1, x_r);

							// Move last child from left sibling to first pointer spot in child
							child.SetChild(1, lsib.GetChild(lsib.NumKeys + 1));

							child.NumKeys++;

							// Move key to parent from left sibling
							int lsib_k = lsib.GetKey(lsib.NumKeys);
							DBAddress lsib_r = lsib.GetRow(lsib.NumKeys);
							x.SetKey(i - 1, lsib_k);
							x.SetRow(i - 1, lsib_r);

							lsib.NumKeys--;

							// Write changes back to disk
							child.SaveNodeToDisk(p_fm);
							x.SaveNodeToDisk(p_fm);
							lsib.SaveNodeToDisk(p_fm);
						}

						// Case 3b
						else if (rsib_size >= p_minKeys) {
							TableIndexNode rsib = new TableIndexNode();
							rsib.Address = x.GetChild(i + 1);
							rsib.LoadNodeFromDisk(p_fm);

							// Bring down smallest from x to child
							int x_k = x.GetKey(i);
							DBAddress x_r = x.GetRow(i);
							// Rotate left: x's key i goes to the end of child, and the right
							// sibling's first key replaces it in x. The sibling's first child
							// becomes child's last, and the sibling's keys and children shift
							// left.
							child.SetKey(child.NumKeys + 1, x_k);
							child.SetRow(child.NumKeys + 1, x_r);
							child.NumKeys++;

							// Move key to parent from right sibling
							int rsib_k = rsib.GetKey(1);
							DBAddress rsib_r = rsib.GetRow(1);
							x.SetKey(i, rsib_k);
							x.SetRow(i, rsib_r);

							// Move rightmost child from right sibling to child
							child.SetChild(child.NumKeys + 1, rsib.GetChild(1));

							// Move all keys over in right sibling
							for (int j = 1; j < rsib.NumKeys; j++) {
								rsib.SetKey(j, rsib.GetKey(j + 1));
								rsib.SetRow(j, rsib.GetRow(j + 1));
							}

							// Move all children over in right sibling
							for (int j = 1; j < rsib.NumKeys + 1; j++)
								rsib.SetChild(j, rsib.GetChild(j + 1));

							rsib.NumKeys--;

							// Write changes back to disk
							child.SaveNodeToDisk(p_fm);
							x.SaveNodeToDisk(p_fm);
							rsib.SaveNodeToDisk(p_fm);
						}

						/*
						 * Case 3c
						 * ##  Bring z down, merge with one neighbor
						 */
						else {
							// Left sibling
							if (lsib_size != 0) {
								TableIndexNode lsib = new TableIndexNode();
								lsib.Address = x.GetChild(i - 1);
								lsib.LoadNodeFromDisk(p_fm);

								int x_k = x.GetKey(i - 1);
								DBAddress x_r = x.GetRow(i - 1);
								// Merge into the left sibling: it receives x's key i-1 at slot t,
								// followed by child's t-1 keys and t children, giving 2t-1 keys. x
								// loses key i-1 and child pointer i. child then refers to the
								// merged node, so the recursion descends into it.
								lsib.SetKey(p_minKeys, x_k);
								lsib.SetRow(p_minKeys, x_r);
								for (int j = i - 1; j < x.NumKeys; j++) {
									x.SetKey(j, x.GetKey(j + 1));
									x.SetRow(j, x.GetRow(j + 1));
								}

								for (int j = i; j < x.NumKeys + 1; j++)
									x.SetChild(j, x.GetChild(j + 1));

								x.NumKeys--;

								// Copy keys from z to lsib
								for (int j = 1; j < p_minKeys; j++) {
									lsib.SetKey(j + p_minKeys, child.GetKey(j));
									lsib.SetRow(j + p_minKeys, child.GetRow(j));
								}

								// Copy children from z to lsib
								for (int j = 1; j < p_minKeys + 1; j++)
									lsib.SetChild(j + p_minKeys, child.GetChild(j));

								lsib.NumKeys = (2 * p_minKeys) - 1;
								child = lsib;

								// Write changes back to disk
								child.SaveNodeToDisk(p_fm);
								x.SaveNodeToDisk(p_fm);
								lsib.SaveNodeToDisk(p_fm);
							}

							// Right sibling
							else if (rsib_size != 0) {
								TableIndexNode rsib = new TableIndexNode();
								rsib.Address = x.GetChild(i + 1);
								rsib.LoadNodeFromDisk(p_fm);

								int x_k = x.GetKey(i);
								DBAddress x_r = x.GetRow(i);
								// Merge with the right sibling the same way: child receives x's
								// key i at slot t, followed by the sibling's keys and children.
								child.SetKey(p_minKeys, x_k);
								child.SetRow(p_minKeys, x_r);
								for (int j = i; j < x.NumKeys; j++) {
									x.SetKey(j, x.GetKey(j + 1));
									x.SetRow(j, x.GetRow(j + 1));
								}

								for (int j = i + 1; j < x.NumKeys + 1; j++)
									x.SetChild(j, x.GetChild(j + 1));

								x.NumKeys--;


								// Copy keys from rsib to z
								for (int j = 1; j < p_minKeys; j++) {
									child.SetKey(j + p_minKeys, rsib.GetKey(j));
									child.SetRow(j + p_minKeys, rsib.GetRow(j));
								}
								for (int j = 1; j < p_minKeys + 1; j++)
									child.SetChild(j + p_minKeys, rsib.GetChild(j));
								child.NumKeys = (2 * p_minKeys) - 1;

								// Write changes back to disk
								child.SaveNodeToDisk(p_fm);
								x.SaveNodeToDisk(p_fm);
								rsib.SaveNodeToDisk(p_fm);
							}


							/*
							 * ## We must have something here -- Although it seems
							 * to redundant to already have this type of check
							 * already ...
							 */
							if (x.NumKeys == 0) {
								if (x == p_root) {
									p_root = child;
									child.Address = ROOT;
									child.SaveNodeToDisk(p_fm);
								} else
									throw new Exception("B-Tree bug.");
							}
						}
					}

					// There are enough nodes, plow on
					return _delete(child, k);
				}
			}
			return true;
		}
		// End delete

	}
}
