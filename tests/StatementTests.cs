/*
 * Runs DELETE, INSERT forms and CREATE DATABASE against a TestDatabase. It also checks the parse
 * and schema error messages that ScanAndParse throws, each against a new bootstrap schema.
 */
using System.IO;
using Xunit;
using SharpClaw;
using SQLParser;
using Schema;

namespace SharpClaw.Tests
{
	/// <summary>DELETE, INSERT without a column list, DEFAULT VALUES and CREATE DATABASE; the parse and schema errors.</summary>
	public class StatementTests
	{
		[Fact]
		public void DeleteWithWhereRemovesOnlyTheMatchingRows()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				Assert.Equal("Delete successful.", db.Run("delete from TestTable where id = 2").Message.ToString());
				Assert.Equal(new[] { "1 alpha", "3 gamma" }, db.Rows("SELECT * FROM TestTable"));

				// A DELETE with no WHERE removes every remaining row.
				db.Run("delete from TestTable");
				Assert.Empty(db.Rows("SELECT * FROM TestTable"));
			}
		}

		[Fact]
		public void InsertWithoutColumnListFillsTheColumnsInOrder()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				db.Run("insert into TestTable values(4, 'delta')");
				Assert.Equal(new[] { "4 delta" }, db.Rows("SELECT * FROM TestTable WHERE id = 4"));
			}
		}

		[Fact]
		public void InsertDefaultValuesStoresZeroAndBlank()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.CreateTestTable();
				db.Run("insert into TestTable default values");
				// DEFAULT VALUES gives 0 for the int and an empty name. Rows trims the name's NUL
				// padding and then joins it after a space, which gives "0 ".
				Assert.Equal(new[] { "1 alpha", "2 beta", "3 gamma", "0 " }, db.Rows("SELECT * FROM TestTable"));
			}
		}

		[Fact]
		public void CreateDatabaseMakesItsFileBesideTheMainOne()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Assert.Equal("Successfully created database.", db.Run("CREATE DATABASE Other 'other.db'").Message.ToString());
				// The file is made at StartUp.FilePath followed by the quoted name. The database
				// is registered under its name upper-cased.
				Assert.True(File.Exists(StartUp.FilePath + "other.db"));
				Assert.True(db.Schema.DatabaseExists("OTHER"));
			}
		}

		[Theory]
		[InlineData("", "Parse string length is 0")]
		[InlineData("SELECT * TestTable", "FROM clause of SELECT query not found.")]
		[InlineData("SELECT * FROM DB_OBJECTS WHERE (ID = 1", "Unterminated sub expression.")]
		[InlineData("SELECT * FROM DB_OBJECTS WHERE ID ! 1", "Undefined use of !")]
		[InlineData("UPDATE DB_OBJECTS NAME = 'x'", "Expected SET")]
		[InlineData("CREATE TABLE t (id text null)", "Expected data type.")]
		[InlineData("CREATE TABLE t (id int)", "Expected NULL or NOT NULL")]
		[InlineData("DELETE FROM DB_OBJECTS ID = 1", "WHERE clause expected.")]
		[InlineData("'' x", "Command '' does not exist.")]
		public void ParseErrorsAreSQLParserExceptions(string query, string message)
		{
			DBRunner runner = new DBRunner(CoreObjects.BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName));
			SQLParserException e = Assert.Throws<SQLParserException>(() => runner.ScanAndParse(query));
			Assert.Equal("Parse Error: " + message, e.Message);
		}

		[Theory]
		[InlineData("SELECT * FROM NoTable", "Object/table 'NOTABLE' not found in schema tree.")]
		[InlineData("SELECT NOPE FROM DB_OBJECTS", "Column NOPE not found in schema tree")]
		[InlineData("INSERT INTO DB_OBJECTS(ID, NOPE) VALUES(9, 'x')", "Column NOPE not found in schema tree")]
		[InlineData("CREATE TABLE DB_TYPES (id int null)", "Table name already exists in database.")]
		public void SchemaErrorsAreSchemaExceptions(string query, string message)
		{
			DBRunner runner = new DBRunner(CoreObjects.BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName));
			// Schema errors come out of ScanAndParse, so names are resolved against the schema
			// tree while the statement is parsed.
			SchemaException e = Assert.Throws<SchemaException>(() => runner.ScanAndParse(query));
			Assert.Equal("Schema Error: " + message, e.Message);
		}
	}
}
