namespace FileCache {
    /// <summary>
    /// B-tree of cached blocks keyed by block ID. Keys and blocks in a node are 1-based, and a node
    /// with n keys has children 1 to n+1. A non-root node holds minKeys-1 to 2*minKeys-1 keys, for
    /// example 2 to 5 when minKeys is 3. CreateTree must run before any other call, since the root
    /// starts out null.
    /// </summary>
    public class Cache {
        private CacheNode p_root;
        private int p_minKeys;

        /// <summary>
        /// Creates a new B-Tree with minimum number of keys (minKeys).
        /// </summary>
        public void CreateTree(int minKeys)
        {
            p_minKeys = minKeys;
            CacheNode newNode = new CacheNode(p_minKeys);
            newNode.Leaf = true;
            newNode.NumKeys = 0;
            p_root = newNode;
        }

        /// <summary>
        /// Returns whether or not the given key (block ID) is in the cache.
        /// </summary>
        public bool IsKeyInCache(int k) {
            return (_searchTree(p_root, k) == null) ? false : true;
        }

        /// <summary>
        /// Searches the B-Tree for key if the key exists.  Returns the node if the key exists.  Returns null if the key doesn't exist.
        /// </summary>
        public CacheNode SearchTree(int k) {
            return _searchTree(p_root, k);
        }

        /// <summary>
        /// Searches the B-Tree for key if the key exists, starting at node (x).  Returns the node if the key exists.  Returns null if the key doesn't exist.
        /// </summary>
        public CacheNode SearchTree(CacheNode x, int k) {
            return _searchTree(x, k);
        }
        
        /// <summary>
        /// Private recursive method for searching the B-Tree.
        /// </summary>
        private CacheNode _searchTree(CacheNode x, int k) {
            // Linear scan for the first key not less than k. If k exceeds every key, i ends at
            // NumKeys+1, which selects the last child.
            int i = 1;
            while (i <= x.NumKeys && k > x.GetKey(i))
                i++;
            if (i <= x.NumKeys && k == x.GetKey(i))
                return x;
            else if (x.Leaf)
                return null;
            else
                return _searchTree(x.GetChild(i), k);
        }

        /// <summary>
        /// Finds the block associated with the given key (block ID).  Returns null if the block isn't in the cache.
        /// </summary>
        public DataUnits.Block FindBlock(int k) {
            CacheNode x = _searchTree(p_root, k);
            if (x == null)
                return null;
            // The returned node is known to hold k, so this loop only locates its slot to return
            // the matching block.
            for (int i = 1; i <= x.NumKeys; i++)
                if (x.GetKey(i) == k)
                    return x.GetBlock(i);
            return null;
        }

        /// <summary>
        /// Finds the block ID of a block with space availabe equal to or greater than the given needed space.  Returns -1 if no block found.
        /// </summary>
        public int FindFreeSpaceInCache(DataUnits.DBBinaryObject bob) {
            return _findFreeSpace(p_root, bob.Length);
        }

        /// <summary>
        /// Recursvie method that does a depth-first search of the cache for a block with free space.
        /// </summary>
        private int _findFreeSpace(CacheNode n, int space_needed) {
            // The search order is block 1, child 1, block 2, child 2 and so on, with the last
            // child searched last. The first block with enough room wins, not the best fit.
            int p = -1;
            int i = 1;
            if (n.Leaf) {
                // Just loop through the keys b/c there are no children.
                while (i <= n.NumKeys) {
                    if (n.GetBlock(i).FreeSpace >= space_needed)
                        return n.GetBlock(i).BlockID;
                    i++;
                }
            } else {
                // Do a depth-first search.
                while (i <= n.NumKeys) {
                    if (n.GetBlock(i).FreeSpace >= space_needed)
                        return n.GetBlock(i).BlockID;
                    p = _findFreeSpace(n.GetChild(i), space_needed);
                    if (p > -1)
                        return p;
                    i++;
                }
                // Here i is NumKeys+1, so this searches the rightmost child, which the loop never
                // reached.
                p = _findFreeSpace(n.GetChild(i), space_needed);
                if (p > -1)
                    return p;
            }
            return p;
        }

        /// <summary>
        /// Inserts a new key (block ID) into the B-Tree
        /// </summary>
        public void Insert(int k, DataUnits.Block b) {
            // A full root, 2*minKeys-1 keys (5 when minKeys is 3), is split under a new empty root
            // first. This is the only way the tree grows taller. Keys are not checked for
            // duplicates, so an existing key is stored again.
            CacheNode r = p_root;
            if (r.NumKeys == 2 * p_minKeys - 1) {
                CacheNode s = new CacheNode(p_minKeys);
                p_root = s;
                s.Leaf = false;
                s.NumKeys = 0;
                // The old root becomes child 1 so _splitChild can lift its median into s.
                s.SetChild(1, r);
                _splitChild(s, 1, r);
                _insertNonFull(s, k, b);
            } else
                _insertNonFull(p_root, k, b);
        }

        /// <summary>
        /// Private recursive method for insertion of a key (block ID) into the B-Tree.
        /// </summary>
        private void _insertNonFull(CacheNode x, int k, DataUnits.Block b) {
            int i = x.NumKeys;
            if (x.Leaf) {
                // Shift larger keys and their blocks one slot right, starting from the end, to
                // open the slot for k.
                while (i >= 1 && k < x.GetKey(i))
                {
                    x.SetKey(i + 1, x.GetKey(i));
                    x.SetBlock(i + 1, x.GetBlock(i));
                    i--;
                }
                x.SetKey(i + 1, k);
                x.SetBlock(i + 1, b);
                x.NumKeys += 1;
            } else {
                // Find the child to descend into. After the increment, i is the first child whose
                // range can hold k.
                while (i >= 1 && k < x.GetKey(i))
                    i--;
                i++;
                // A full child is split before descending, so the recursion never reaches a full
                // node and no split has to travel back up.
                if (x.GetChild(i).NumKeys == 2 * p_minKeys - 1) {
                    _splitChild(x, i, x.GetChild(i));
                    // The lifted median now sits at key i. Larger keys belong to the new sibling
                    // at child i+1.
                    if (k > x.GetKey(i))
                        i++;
                }
                _insertNonFull(x.GetChild(i), k, b);
            }
        }

        /// <summary>
        /// Private recursive method for splitting a child of the B-Tree node if it's full.
        /// </summary>
        private void _splitChild(CacheNode x, int i, CacheNode y) {
            // Splits the full child y at child position i of the non-full node x. y keeps keys 1
            // to minKeys-1, key minKeys moves up into x at i, and the rest move to the new node z.
            // For example, with minKeys 3, keys 1-2 stay, key 3 moves up and keys 4-5 go to z.
            CacheNode z = new CacheNode(p_minKeys);
            z.Leaf = y.Leaf;
            z.NumKeys = p_minKeys - 1;
            for (int j = 1; j <= p_minKeys - 1; j++) {
                z.SetKey(j, y.GetKey(j + p_minKeys));
                z.SetBlock(j, y.GetBlock(j + p_minKeys));
            }
            if (!y.Leaf) {
                for (int j = 1; j <= p_minKeys; j++) {
                    z.SetChild(j, y.GetChild(j + p_minKeys));
                }
            }
            // Lowering the count is enough to drop the moved entries. The old slots are not
            // cleared.
            y.NumKeys = p_minKeys - 1;
            // Shift x's later children right from the end to open child slot i+1 for z. Then open
            // key slot i for the median the same way.
            for (int j = x.NumKeys + 1; j >= i + 1; j--) {
                x.SetChild(j + 1, x.GetChild(j));
            }
            x.SetChild(i + 1, z);
            for (int j = x.NumKeys; j >= i; j--) {
                x.SetKey(j + 1, x.GetKey(j));
                x.SetBlock(j + 1, x.GetBlock(j));
            }
            x.SetKey(i, y.GetKey(p_minKeys));
            x.SetBlock(i, y.GetBlock(p_minKeys));
            x.NumKeys += 1;
        }

        /// <summary>
        /// Private method that finds the largest node of a given B-Tree.
        /// </summary>
        private CacheNode _findLargest(CacheNode x) {
            // The largest key of the subtree is the last key of the returned leaf.
            CacheNode cur = x;
            while (!cur.Leaf) {
                cur = cur.GetChild(cur.NumKeys + 1);
            }
            return cur;
        }

        /// <summary>
        /// Private method that finds the smallest node of a given B-Tree.
        /// </summary>
        private CacheNode _findSmallest(CacheNode x) {
            // The smallest key of the subtree is key 1 of the returned leaf.
            CacheNode cur = x;
            while (!cur.Leaf) {
                cur = cur.GetChild(1);
            }
            return cur;
        }

        /// <summary>
        /// Deletes a block given its id from the B-Tree.
        /// </summary>
        public bool Delete(int k) {
            // Returns false only when the search ends in a leaf that lacks k. The root can change
            // when it loses its last key.
            return _delete(p_root, k);
        }
        
        /// <summary>
        /// Private recursive method for deleting a key from the B-Tree.
        /// </summary>
        private bool _delete(CacheNode x, int k) {
            // If x is a leaf, then simply remove the key.
            if (x.Leaf) {                
                // Find where the key is located.
                int i = x.NumKeys;
                // Walk left from the last key until a key not greater than k, or slot 1, is
                // reached. If that slot is not k, the key is absent.
                while (i > 1 && k < x.GetKey(i)) {
                    i--;
                }
                if (x.GetKey(i) != k)
                    return false;
                // Close the gap by shifting later keys and blocks one slot left.
                while (i < x.NumKeys) {
                    x.SetKey(i, x.GetKey(i + 1));
                    x.SetBlock(i, x.GetBlock(i + 1));
                    i++;
                }
                x.NumKeys -= 1;
            } else {
                // i ends as the index of k when x holds it, or as the child whose range holds k.
                // NumKeys+1 means k is larger than every key.
                int i = x.NumKeys + 1;
                while (i > 1 && k <= x.GetKey(i - 1)) {
                    i--;
                }
                int ky;
                // When i is past the last key there is no key to compare, so ky gets -1.
                if (i != (x.NumKeys + 1))
                    ky = x.GetKey(i);
                else
                    ky = -1;
                if (ky == k) {
                    // Case 2: When right down the middle of a node.
                    CacheNode y = x.GetChild(i);  // Left child.
                    // The left child can spare a key, so k is replaced by its predecessor and the
                    // predecessor is then deleted from the left subtree.
                    if (y.NumKeys >= p_minKeys) {
                        // Case 2a: The node to the left of the key in node (x) has minKeys or more.
                        CacheNode xrli = _findLargest(y);  // Find the largest node of left child
                        int z = xrli.GetKey(xrli.NumKeys);  // Largest key of left child.
                        DataUnits.Block bz = xrli.GetBlock(xrli.NumKeys);  // Largest block of left child.
                        x.SetKey(i, z);
                        x.SetBlock(i, bz);
                        _delete(y, z);  // Recursive call.
                    } else {
                        // Case 2b: The node to the left of the key in node (x) has minKeys - 1 or less.
                        CacheNode z = x.GetChild(i + 1);
                        // This mirrors the left case: k is replaced by its successor, which is
                        // then deleted from the right subtree.
                        if (z.NumKeys >= p_minKeys) {
                            // Case 2b.1: Now check to see if the node to the right has minKeys or more.
                            CacheNode xrli = _findSmallest(z);  // Find the smallest node of right child
                            int sz = xrli.GetKey(1);  // Smallest key of right child.
                            DataUnits.Block bz = xrli.GetBlock(1);  // Smallest block of right child.
                            x.SetKey(i, sz);
                            x.SetBlock(i, bz);
                            _delete(z, sz);  // Recursive call.
                        } else {
                            // Case 2b.2:  By now, you know that the node to the left and right have minKeys-1 or less, so merge the two child nodes into one new middle node.
                            // Then traverse down the middle node and delete the key.
                            y.SetKey(p_minKeys, k);  // Copy the key that you deleted from the parent node into middle child.
                            y.SetBlock(p_minKeys, x.GetBlock(i));  // Copy the block that you deleted from the parent node into middle child.
                            // Delete the key you just copied, and delete the right pointer to the node you are getting rid of.
                            for (int j = i; j < x.NumKeys; j++) {
                                x.SetKey(j, x.GetKey(j + 1));
                                x.SetBlock(j, x.GetBlock(j + 1));
                            }
                            for (int j = i + 1; j < (x.NumKeys + 1); j++) {
                                x.SetChild(j, x.GetChild(j + 1));
                            }
                            x.NumKeys -= 1;
                            // After this, y holds its minKeys-1 keys, then k at slot minKeys, then
                            // z's minKeys-1 keys. For example, minKeys 3 gives 2 + 1 + 2 = 5 keys
                            // and 6 children.
                            for (int j = 1; j < p_minKeys; j++) {  // Copy the stuff from node to the right into middle node.
                                y.SetKey(j + p_minKeys, z.GetKey(j));
                                y.SetBlock(j + p_minKeys, z.GetBlock(j));
                            }
                            for (int j = 1; j < p_minKeys + 1; j++) {  // Copy the stuff from node to the right into middle node.
                                y.SetChild(j + p_minKeys, z.GetChild(j));
                            }
                            y.NumKeys = 2 * p_minKeys - 1;  // middle node now has "full" keys.
                            // Every non-root node is entered here with at least minKeys keys, so
                            // only the root can reach zero. The tree then loses one level.
                            if (x.NumKeys == 0) {  // If x has no more keys, then it's just a pointer to a node.  Make x that node and forget node x.
                                if (x == p_root) {  // If x is the root node, make root x's child.
                                    p_root = y;
                                } else {  // Else, signal that we have a bug.
                                    throw new System.Exception("B-Tree bug.");
                                }
                            }
                            // Recursively delete K in the middle child (y) which now contains the deleted key and both its children.
                            _delete(y, k);  // Recursive call.
                        }
                    }
                } else {
                    // Case 3.
                    CacheNode y = x.GetChild(i);
                    // Before descending, y is raised to at least minKeys keys so a deletion
                    // further down cannot leave it short. It borrows through x from a sibling with
                    // a spare key, and otherwise merges with a sibling.
                    if (y.NumKeys == p_minKeys - 1) {
                        // A count stays 0 when that sibling does not exist. The merge branch below
                        // relies on this to pick a side.
                        int left = 0;
                        int right = 0;
                        if (i != 1) {
                            left = x.GetChild(i - 1).NumKeys;
                        }
                        if (i != (x.NumKeys + 1)) {
                            right = x.GetChild(i + 1).NumKeys;
                        }
                        if (left >= p_minKeys) {
                            // If the left node has minKeys or more keys, drag down a key from x into y.
                            CacheNode z = x.GetChild(i - 1);
                            int key = x.GetKey(i - 1);
                            DataUnits.Block block = x.GetBlock(i - 1);
                            // Shift y's keys, blocks and children one slot right to free slot 1
                            // for the separator that comes down from x.
                            for (int j = p_minKeys + 1; j > 1; j--) {  // Move both key and left pointer of y right 1.
                                y.SetKey(j, y.GetKey(j - 1));
                                y.SetBlock(j, y.GetBlock(j - 1));
                                y.SetChild(j, y.GetChild(j - 1));
                            }
                            y.SetKey(1, key);
                            y.SetBlock(1, block);
                            y.SetChild(1, z.GetChild(z.NumKeys + 1)); // Make the first pointer in node y point to the last pointer in node z.
                            y.NumKeys += 1;
                            // z's last key moves up to replace the separator that moved down. z's
                            // last child now belongs to y.
                            int lky = z.GetKey(z.NumKeys);  // Left greatest key.
                            DataUnits.Block lb = z.GetBlock(z.NumKeys);  // Left greatest block
                            x.SetKey(i - 1, lky);  // Copy the left greatest key of node z into node x.
                            x.SetBlock(i - 1, lb);
                            z.NumKeys -= 1;  // Delete the left greatest key of node z.
                        } else if (right >= p_minKeys) {
                            // Else if the right node has minKeys or more keys, drag down a key from x into y.
                            CacheNode z = x.GetChild(i + 1);
                            // Mirror rotation: separator i moves to the end of y, z's first key
                            // replaces it, and z's first child becomes y's last child.
                            int key = x.GetKey(i);
                            DataUnits.Block bl = x.GetBlock(i);
                            y.SetKey(y.NumKeys + 1, key);  // Copy key from node x into node y.
                            y.SetBlock(y.NumKeys + 1, bl);
                            y.NumKeys += 1;
                            int rsk = z.GetKey(1);  // Right smallest key.
                            DataUnits.Block b = z.GetBlock(1);  // Right smallest block.
                            x.SetKey(i, rsk);  // Copy the right smallest key of node z into node x.
                            x.SetBlock(i, b);
                            y.SetChild(y.NumKeys + 1, z.GetChild(1));  // Set the second child of y to the first child of z.
                            // Now you can delete the first key and child pointer of node z.
                            for (int j = 1; j < z.NumKeys; j++) {
                                z.SetKey(j, z.GetKey(j + 1));
                                z.SetBlock(j, z.GetBlock(j + 1));
                            }
                            for (int j = 1; j < (z.NumKeys + 1); j++) {
                                z.SetChild(j, z.GetChild(j + 1));
                            }
                            z.NumKeys -= 1;
                        } else {  // Case 3b
                            CacheNode z;
                            // The left sibling is preferred for merging. y is then pointed at the
                            // merged node so the descent continues there.
                            if (left != 0) {  // Case where left node is valid.
                                z = x.GetChild(i - 1);
                                int lky = x.GetKey(i - 1);
                                DataUnits.Block lb = x.GetBlock(i - 1);
                                z.SetKey(p_minKeys, lky);  // Copy the key that you move down from the parent node into left child.
                                z.SetBlock(p_minKeys, lb);
                                for (int j = i - 1; j < x.NumKeys; j++) {
                                    x.SetKey(j, x.GetKey(j + 1));
                                    x.SetBlock(j, x.GetBlock(j + 1));
                                }
                                for (int j = i; j < (x.NumKeys + 1); j++) {
                                    x.SetChild(j, x.GetChild(j + 1));
                                }
                                x.NumKeys -= 1;
                                for (int j = 1; j < p_minKeys; j++) {  // Copy the stuff from node y into node z combining the two nodes.
                                    z.SetKey(j + p_minKeys, y.GetKey(j));
                                    z.SetBlock(j + p_minKeys, y.GetBlock(j));
                                }
                                for (int j = 1; j < p_minKeys + 1; j++) {
                                    z.SetChild(j + p_minKeys, y.GetChild(j));
                                }
                                z.NumKeys = 2 * p_minKeys - 1;  // node z now has "full" keys.
                                y = z;  // set y so it points to node z.
                            } else if (right != 0) {  // Else the right node should be valid.
                                z = x.GetChild(i + 1);
                                int rky = x.GetKey(i);
                                DataUnits.Block rb = x.GetBlock(i);
                                y.SetKey(p_minKeys, rky);  // Copy the key that you move down from the parent node into left child.
                                y.SetBlock(p_minKeys, rb);
                                for (int j = i; j < x.NumKeys; j++) {
                                    x.SetKey(j, x.GetKey(j + 1));
                                    x.SetBlock(j, x.GetBlock(j + 1));
                                }
                                for (int j = i + 1; j < (x.NumKeys + 1); j++) {
                                    x.SetChild(j, x.GetChild(j + 1));
                                }
                                x.NumKeys -= 1;
                                for (int j = 1; j < p_minKeys; j++) {  // Copy the stuff from node z into node y combining the two nodes.
                                    y.SetKey(j + p_minKeys, z.GetKey(j));
                                    y.SetBlock(j + p_minKeys, z.GetBlock(j));
                                }
                                for (int j = 1; j < p_minKeys + 1; j++) {
                                    y.SetChild(j + p_minKeys, z.GetChild(j));
                                }
                                y.NumKeys = 2 * p_minKeys - 1;  // node y now has "full" keys.
                            }
                            if (x.NumKeys == 0) {  // If root node is 0, make node y the root node.
                                if (x == p_root) {  // If x is the root node, make root x's child.
                                    p_root = y;
                                } else {  // Else, signal that we have a bug.
                                    throw new System.Exception("B-Tree bug.");
                                }
                            }
                        }
                    }
                    // y now has at least minKeys keys, or is the merged node covering k's range.
                    return _delete(y, k);
                }
            }
            return true;
        }        
    }
}
