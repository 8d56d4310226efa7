/*
 * Contract for values that report a byte length, expose bytes and load from an array.
 */
namespace DataUnits
{
	public interface ISerializable
	{
		int Length { get; }
		byte[] Bytes { get; }
		void SetBytes(byte[] bytes, int src_offset, int dest_offset, int length);
	}
}
