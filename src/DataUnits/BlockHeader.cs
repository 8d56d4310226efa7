/*
 * Groups an int block id and two short counts as bare public fields.
 */
namespace DataUnits
{
	public struct BlockHeader
	{
		public int BlockID;
		public short NumBobs;
		public short FreeSpace;
	}
}
