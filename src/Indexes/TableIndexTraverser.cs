/*
 * Reads every row of a disk-stored B-tree into a RowSet in key order. Assign SetRootNode first,
 * since FullTableScan throws while no root is loaded. _scan recurses from that root, passing each
 * row's stored bytes and its key to the RowSet.
 */
using System;
using DataUnits;
using RowSetObjects;
using StorageManager;

namespace Indexes {
	public class TableIndexTraverser {
		private TableIndexNode m_Root;
		private FileManager m_fm;


		public TableIndexTraverser(FileManager file_manager) {
			m_fm = file_manager;
		}


		public RowSet FullTableScan(RowSet rs) {
			if (m_Root == null)
				throw new Exception("Root node must be set to perform index traversal");

			return _scan(m_Root, rs);
		}

		private RowSet _scan(TableIndexNode n, RowSet rs) {
			if (n.Leaf) {
				for (int i = 1; i <= n.NumKeys; i++) {
					// Get key value
					int k = n.GetKey(i);

					// Insert rowdata into new rowset
					rs.InsertRow(m_fm.GetBOB(n.GetRow(i)), k);
				}
				return rs;
			} else {
				// For an internal node with 2 keys this visits child 1, key 1, child 2, key 2,
				// then child 3 below.
				for (int i = 1; i <= n.NumKeys; i++) {
					TableIndexNode child = new TableIndexNode();
					child.Address = n.GetChild(i);
					child.LoadNodeFromDisk(m_fm);
					rs = _scan(child, rs);

					// Insert rowdata into new rowset
					rs.InsertRow(m_fm.GetBOB(n.GetRow(i)), n.GetKey(i));
				}

				TableIndexNode rightmost_child = new TableIndexNode();
				rightmost_child.Address = n.GetChild(n.NumKeys + 1);
				rightmost_child.LoadNodeFromDisk(m_fm);
				rs = _scan(rightmost_child, rs);

				return rs;
			}
		}


		/**
		 * Sets the root node of this tree.
		 */
		public DBAddress SetRootNode {
			// The root is read from disk here, so later changes on disk are not seen until this is
			// set again.
			set {
				TableIndexNode node = new TableIndexNode();
				node.Address = value;
				node.LoadNodeFromDisk(m_fm);
				m_Root = node;
			}
		}
	}
}
