/*
 * Holds one B-tree node as fixed arrays of keys, blocks and child links sized once from minKeys;
 * the accessors take 1-based positions, as Cache's loops use, and shift them to 0-based indexes.
 */
namespace FileCache {
    public class CacheNode {
        private bool p_leaf;
        private int p_numKeys;
        private int[] p_keys;
        private DataUnits.Block[] p_block;
        private CacheNode[] p_children;

        public CacheNode(int minKeys) {
            // For minKeys 3 this gives 5 key and block slots and 6 child slots.
            int mk = 2 * minKeys - 1;
            p_keys = new int[mk];
            p_block = new DataUnits.Block[mk];
            p_children = new CacheNode[p_keys.Length + 1];
            // -1 marks the count as unset; Cache assigns NumKeys and Leaf right after
            // construction.
            p_numKeys = -1;
        }

        public bool Leaf
        {
            get { return p_leaf; }
            set { p_leaf = value; }
        }
        public int NumKeys {
            get { return p_numKeys; }
            set { p_numKeys = value; }
        }

        public void SetChild(int i, CacheNode child) {
            // Position 0, or one past capacity, throws IndexOutOfRangeException.
            p_children[i - 1] = child;
        }
        public CacheNode GetChild(int i) {
            return p_children[i - 1];
        }
        public void SetKey(int i, int k) {
            p_keys[i - 1] = k;
        }
        public int GetKey(int i) {
            return p_keys[i - 1];
        }
        public void SetBlock(int i, DataUnits.Block b)
        {
            p_block[i - 1] = b;
        }
        public DataUnits.Block GetBlock(int i) {
            return p_block[i - 1];
        }
    }
}
