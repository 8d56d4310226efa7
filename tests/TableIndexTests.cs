/*
 * Builds TableIndex B-trees in a test database's main data file, then reopens them from their root
 * address to check what was written. One test checks node serialization without any file.
 */
using System;
using Xunit;
using DataUnits;
using Indexes;
using StorageManager;

namespace SharpClaw.Tests
{
	/// <summary>A table's B-tree of rows in the data file (MinKeys 20: a node holds 19 to 39 keys).</summary>
	public class TableIndexTests
	{
		[Fact]
		public void MergeThatEmptiesTheRootLeavesTheMergedNodeAtTheRootAddress()
		{
			using (TestDatabase db = new TestDatabase())
			{
				FileManager fm = db.Schema.GetDatabaseNode("DB_MAIN").FileManager;
				// CreateIndex returns the root address, and a TableIndex is opened on it.
				DBAddress root = TableIndex.CreateIndex(fm);
				TableIndex index = new TableIndex(fm, root);
				DBAddress row = fm.InsertBOB(new DBBinaryObject(new DBInt(7).Bytes));
				for (int k = 1; k <= 40; k++)
					index.Insert(k, row);

				// root [20] over leaves 1..19 and 21..39: a key under the root merges them
				index.Delete(40);
				// Key 100 is not in the tree, and deleting it must not throw.
				index.Delete(100);
				// A fresh TableIndex reads the root from the file. After the merge it holds keys 1
				// to 39, so NumKeys and HighValue are both 39.
				Assert.Equal(39, new TableIndex(fm, root).Root.NumKeys);
				Assert.Equal(39, new TableIndex(fm, root).HighValue(root));
			}
		}

		[Fact]
		public void InsertIntoAnotherTreeLeavesTheIndexsOwnTree()
		{
			using (TestDatabase db = new TestDatabase())
			{
				FileManager fm = db.Schema.GetDatabaseNode("DB_MAIN").FileManager;
				TableIndex index = new TableIndex(fm, TableIndex.CreateIndex(fm));
				DBAddress other = TableIndex.CreateIndex(fm);
				DBAddress row = fm.InsertBOB(new DBBinaryObject(new DBInt(7).Bytes));
				// This overload writes into the tree at other. The index's own tree stays empty,
				// and its HighValue is 0.
				for (int k = 1; k <= 40; k++)
					index.Insert(k, other, row);

				Assert.Equal(0, index.HighValue());
				Assert.Equal(40, index.HighValue(other));
				Assert.NotNull(index.SearchTree(other, 40));
			}
		}

		[Fact]
		public void SerializedHoldsTheNodesContents()
		{
			TableIndexNode node = new TableIndexNode();
			node.Leaf = true;
			node.NumKeys = 1;
			node.SetKey(1, 42);

			// The layout is Leaf as a bool at byte 0, NumKeys as an Int16 at bytes 1–2, and key 1
			// as an Int32 from byte 3.
			byte[] bytes = node.Serialized.Bytes;
			Assert.True(BitConverter.ToBoolean(bytes, 0));
			Assert.Equal(1, BitConverter.ToInt16(bytes, 1));
			Assert.Equal(42, BitConverter.ToInt32(bytes, 3));
		}
	}
}
