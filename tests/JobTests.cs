/*
 * Runs SQL through a TestDatabase's DBRunner against a new data file and compares SELECT results
 * as space-joined rows. It covers the system tables, CREATE/INSERT/SELECT, WHERE, UPDATE, parse
 * errors, many inserts and reloading a saved file.
 */
using Xunit;
using SharpClaw;
using SQLParser;

namespace SharpClaw.Tests
{
	/// <summary>The jobs of the Query window, through DBRunner and CoreObjects as it calls them.</summary>
	public class JobTests
	{
		[Fact]
		public void NewDatabaseFillsTheFourSystemTables()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// The bootstrap gives the four system tables object IDs 0 to 3, so the first user
				// table gets ID 4, which is the OBJ_ID queried below.
				Assert.Equal(new[] { "0 DB_OBJECTS", "1 DB_INDEXES", "2 DB_COLUMNS", "3 DB_TYPES" }, db.Rows("SELECT * FROM DB_OBJECTS"));
				Assert.Contains("2 INT 4", db.Rows("SELECT * FROM DB_TYPES"));
			}
		}

		[Fact]
		public void CreateTableInsertAndSelectAll()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				Assert.Equal(new[] { "1 alpha", "2 beta", "3 gamma" }, db.Rows("SELECT * FROM TestTable"));
				// Each DB_COLUMNS row holds column number, object ID, name, type and size. Type 2
				// is the INT row of DB_TYPES, and 40 is the char length given in CreateTestTable.
				Assert.Equal(new[] { "0 4 ID 2 4", "1 4 NAME 4 40" }, db.Rows("SELECT * FROM DB_COLUMNS WHERE OBJ_ID = 4"));

				// a new table's index root can hold the quote byte (here object 39)
				Assert.Equal("Successfully created table.", db.Run("create table T2 (a int not null)").Message.ToString());
				db.Run("insert into T2 values(5)");
				Assert.Equal(new[] { "5" }, db.Rows("SELECT * FROM T2"));

				Assert.Equal("Successfully created table.", db.Run("create table TestTable2 (ab int null, a int null)").Message.ToString());
				db.Run("insert into TestTable2(ab, a) values(7, 8)");
				// The result "8 7" shows that output follows the SELECT list order. It also shows
				// that a resolves to column a and not to ab.
				Assert.Equal(new[] { "8 7" }, db.Rows("SELECT a, ab FROM TestTable2"));
				// Creating the two other tables left TestTable's three rows in place.
				Assert.Equal(3, db.Rows("SELECT * FROM TestTable").Count);
			}
		}

		[Fact]
		public void SelectColumnListWithWhere()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				Assert.Equal(new[] { "beta", "gamma" }, db.Rows("SELECT name FROM TestTable WHERE id > 1"));
				Assert.Equal(new[] { "gamma 3" }, db.Rows("select name, id from TestTable where name = 'gamma'"));
				// Tabs between keywords must parse the same as spaces.
				Assert.Equal(new[] { "beta", "gamma" }, db.Rows("SELECT name\tFROM TestTable\tWHERE id > 1"));
			}
		}

		[Fact]
		public void UpdateChangesTheMatchingRows()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				// Both assignments in SET apply to the one row where id = 2.
				Assert.Equal("Update successful.", db.Run("update TestTable set name = 'BETA', id = 20 where id = 2").Message.ToString());
				// The updated row keeps its position in SELECT * order.
				Assert.Equal(new[] { "1 alpha", "20 BETA", "3 gamma" }, db.Rows("SELECT * FROM TestTable"));
			}
		}

		[Fact]
		public void ParseAcceptsAGoodStatementAndRejectsAMisspeltCommand()
		{
			// Builds only the bootstrap schema, with no data file, and calls ScanAndParse rather
			// than ExecuteQuery.
			DBRunner runner = new DBRunner(CoreObjects.BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName));
			runner.ScanAndParse("SELECT NAME FROM DB_OBJECTS WHERE ID = 1");

			SQLParserException e = Assert.Throws<SQLParserException>(() => runner.ScanAndParse("SELEC * FROM DB_OBJECTS"));
			Assert.Equal("Parse Error: Command 'SELEC' does not exist.", e.Message);
		}

		[Fact]
		public void InsertFiveHundredRowsAreAllCounted()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				for (int i = 0; i < 500; i++)
					db.Run("insert into TestTable(id, name) values(0, 'Stress Test - Stress Test - Stress Test')");

				// The three rows from CreateTestTable plus 500 inserts give 503. Repeated id 0
				// values are all kept.
				Assert.Equal(503, db.Rows("SELECT * FROM TestTable").Count);
				Assert.Equal(new[] { "3 gamma" }, db.Rows("SELECT * FROM TestTable WHERE id = 3"));
			}
		}

		[Fact]
		public void LoadDatabaseGivesBackTheTablesAndRows()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				// The schema is shut down before LoadDataFile, and the runner is rebuilt on the
				// returned tree. The later inserts and updates then run against the reloaded file.
				db.Schema.ShutDown();

				db.Schema = CoreObjects.LoadDataFile(db.Schema);
				db.Runner = new DBRunner(db.Schema);

				Assert.Equal(new[] { "1 alpha", "2 beta", "3 gamma" }, db.Rows("SELECT * FROM TestTable"));
				db.Run("insert into TestTable(id, name) values(4, 'delta')");
				db.Run("update TestTable set name = 'ALPHA' where id = 1");
				Assert.Equal(new[] { "1 ALPHA", "2 beta", "3 gamma", "4 delta" }, db.Rows("SELECT * FROM TestTable"));
			}
		}
	}
}
