/*
 * Checks WHERE arithmetic, operator precedence and NOT through SELECTs on TestTable. It then
 * checks DBChar comparisons through SQL and directly on zero-padded values.
 */
using Xunit;
using DataUnits;

namespace SharpClaw.Tests
{
	/// <summary>The rules of LogicTreeNode.Evaluate and of DBChar's comparisons.</summary>
	public class WhereTests
	{
		[Fact]
		public void EvaluateArithmeticSignsAndParentheses()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				Assert.Equal(new[] { "beta" }, db.Rows("SELECT name FROM TestTable WHERE id + 1 = 3"));
				Assert.Equal(new[] { "gamma" }, db.Rows("SELECT name FROM TestTable WHERE id * 2 - 1 = 5"));
				Assert.Equal(new[] { "beta", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE id / 2 = 1"));
				// No id is -2, so a negative literal matches nothing.
				Assert.Empty(db.Rows("SELECT name FROM TestTable WHERE id = -2"));
				// Unary minus also applies to a column, so -id = -2 picks id 2.
				Assert.Equal(new[] { "beta" }, db.Rows("SELECT name FROM TestTable WHERE -id = -2"));
				Assert.Equal(new[] { "beta" }, db.Rows("SELECT name FROM TestTable WHERE id = +2"));
				Assert.Equal(new[] { "gamma" }, db.Rows("SELECT name FROM TestTable WHERE (id = 1 OR id = 3) AND name = 'gamma'"));
				// Without parentheses, AND binds tighter than OR, so this reads as id = 1 OR (id =
				// 3 AND name = 'gamma').
				Assert.Equal(new[] { "alpha", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE id = 1 OR id = 3 AND name = 'gamma'"));
				Assert.Equal(new[] { "gamma" }, db.Rows("SELECT name FROM TestTable WHERE (id + 1) * 2 = 8"));
				// NOT written after the parenthesised condition negates it, keeping every row
				// except id 2.
				Assert.Equal(new[] { "alpha", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE (id = 2) NOT"));
			}
		}

		[Fact]
		public void CharComparisonsFollowTheBytesInOrder()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				Assert.Equal(new[] { "alpha", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE name <> 'beta'"));
				Assert.Equal(new[] { "alpha", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE name != 'beta'"));
				// Comparison goes byte by byte: 'g' is above 'c', and 'a' and 'b' are below it.
				Assert.Equal(new[] { "gamma" }, db.Rows("SELECT name FROM TestTable WHERE name > 'c'"));
				Assert.Equal(new[] { "alpha", "beta" }, db.Rows("SELECT name FROM TestTable WHERE name < 'c'"));
				Assert.Equal(new[] { "gamma" }, db.Rows("SELECT name FROM TestTable WHERE name >= 'gamma'"));
				Assert.Equal(new[] { "alpha", "beta" }, db.Rows("SELECT name FROM TestTable WHERE name <= 'beta'"));
				// A literal of 33000 characters, more than short.MaxValue, must still compare and
				// differ from every name.
				Assert.Equal(new[] { "alpha", "beta", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE name <> '" + new string('x', 33000) + "'"));
				db.Run("insert into TestTable(id, name) values(4, 'al')");
				// 'al' is a prefix of 'alpha', but equality matches only the exact value.
				Assert.Equal(new[] { "al" }, db.Rows("SELECT name FROM TestTable WHERE name = 'al'"));
			}
		}

		[Fact]
		public void CharPaddedWithZerosEqualsOnlyItsValue()
		{
			// Two trailing zero bytes pad "beta", as a fixed-width char column stores a shorter
			// value.
			DBChar padded = new DBChar(new byte[] { (byte)'b', (byte)'e', (byte)'t', (byte)'a', 0, 0 });
			DBChar beta = "beta";
			DBChar bet = "bet";
			DBChar betb = "betb";

			// Trailing zeros are ignored for equality. "bet" is shorter and so lower. "betb"
			// differs at its last byte, and since 'a' is below 'b', padded is less than it.
			Assert.True(padded.OpEqual(padded, beta));
			Assert.False(padded.OpEqual(padded, bet));
			Assert.True(padded.OpNotEqual(padded, bet));
			Assert.True(padded.OpGreater(padded, bet));
			Assert.True(padded.OpLess(bet, padded));
			Assert.True(padded.OpNotEqual(padded, betb));
			Assert.True(padded.OpLess(padded, betb));
			Assert.False(padded.OpGreater(padded, betb));
			Assert.True(padded.OpGreaterEqual(padded, beta));
			Assert.True(padded.OpLessEqual(padded, beta));
			Assert.False(padded.OpLess(padded, beta));
			// The != operator must agree with OpNotEqual on padded values.
			Assert.False(padded != beta);
			Assert.True(padded != betb);
		}
	}
}
