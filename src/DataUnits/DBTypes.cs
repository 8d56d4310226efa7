/*
 * Fixed DBInt codes from 0 to 5 for each value kind; the Type overrides return them.
 */
namespace DataUnits
{
	public abstract class DBTypes
	{
		public static DBInt ADDRESS { get { return 0; } }
		public static DBInt SHORT { get { return 1; } }
		public static DBInt INTEGER { get { return 2; } }
		public static DBInt LONG { get { return 3; } }
		public static DBInt CHAR { get { return 4; } }
		public static DBInt BINARY_OBJECT { get { return 5; } }
	}
}
