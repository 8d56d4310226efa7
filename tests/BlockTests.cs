/*
 * Checks that binary objects stored in a Block read back correctly both from the live block and
 * from a new Block built from its Bytes, which is how a block is reloaded.
 */
using Xunit;
using DataUnits;

namespace SharpClaw.Tests
{
	/// <summary>Binary objects inside one block, as FileManager stores rows and index nodes.</summary>
	public class BlockTests
	{
		[Fact]
		public void UpdateWithShorterBytesReadsBackOnlyThoseBytes()
		{
			Block block = Block.CreateEmptyBlock(1);
			DBAddress address = block.InsertBOB(new DBBinaryObject(new byte[] { 1, 2, 3, 4 }));
			// The new value is 2 bytes where 4 were stored. Reading it back from a rebuilt block
			// as well shows that the stored length changed, so the old tail cannot leak through.
			block.UpdateBOB(address, new DBBinaryObject(new byte[] { 9, 8 }));

			Assert.Equal(new byte[] { 9, 8 }, block.GetBOB(address).Bytes);
			Assert.Equal(new byte[] { 9, 8 }, new Block(1, block.Bytes).GetBOB(address).Bytes);
		}

		[Fact]
		public void BlockTakesAsManySmallObjectsAsItsFreeSpaceAllows()
		{
			Block block = Block.CreateEmptyBlock(1);
			int count = 0;
			// Inserts until fewer than 4 bytes remain free. Each value is a 4-byte DBInt, matching
			// INT's size in DB_TYPES.
			while (block.FreeSpace >= 4)
			{
				block.InsertBOB(new DBBinaryObject(new DBInt(count).Bytes));
				count++;
			}

			Assert.True(count > 600);
			Block loaded = new Block(1, block.Bytes);
			// The last object is found at slot count-1 of block 1, so slots are numbered from 0 in
			// insertion order.
			Assert.Equal(new DBInt(count - 1).Bytes, loaded.GetBOB(new DBAddress(1, (short)(count - 1))).Bytes);
		}
	}
}
