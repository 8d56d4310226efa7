namespace DataUnits
{
	public abstract class DBTypes
	{
		public static DBInt ADDRESS { get { return (DBInt)0; } }
		public static DBInt SHORT { get { return (DBInt)1; } }
		public static DBInt INTEGER { get { return (DBInt)2; } }
		public static DBInt LONG { get { return (DBInt)3; } }
		public static DBInt CHAR { get { return (DBInt)4; } }
		public static DBInt BINARY_OBJECT { get { return (DBInt)5; } }
	}
}
