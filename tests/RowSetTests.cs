/*
 * Fills a RowSet with 0, 255, 256 and 257 rows and walks the cursor forward and to the last row.
 */
using Xunit;
using DataUnits;
using RowSetObjects;

namespace SharpClaw.Tests
{
	/// <summary>RowSet's cursor over its arrays of 256 values.</summary>
	public class RowSetTests
	{
		[Theory]
		[InlineData(0)]
		[InlineData(255)]
		[InlineData(256)]
		[InlineData(257)]
		public void CursorVisitsEveryRowOnceAndEnds(int count)
		{
			RowSet rs = new RowSet();
			rs.AddColumn("T", "ID", DBTypes.INTEGER, 4);
			for (int i = 0; i < count; i++)
				rs.InsertRow(new DBBinaryObject(new DBInt(i).Bytes), i);

			rs.CreateCursor();
			int rows = 0;
			// The rows <= count guard stops a cursor that never reaches End. Assert.Equal on the
			// count then fails instead of the loop running forever.
			while (!rs.End && rows <= count)
			{
				Assert.Equal(rows.ToString(), rs["ID"].ToString());
				rows++;
				rs.MoveNext();
			}

			Assert.Equal(count, rows);
			Assert.True(rs.End);

			// With no rows, MoveLast must leave End true. Otherwise it lands on the last inserted
			// value.
			rs.MoveLast();
			if (count > 0)
			{
				Assert.Equal((count - 1).ToString(), rs["ID"].ToString());
				rs.MoveNext();
			}
			Assert.True(rs.End);
		}
	}
}
