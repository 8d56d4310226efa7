using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using SharpClaw;
using Schema;
using RowSetObjects;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharpClaw.Tests
{
	/// <summary>
	/// A new data file in a temporary folder of its own (the file name is fixed), as New Database
	/// makes it; Dispose shuts the schema tree down, which stops the data file's writer thread.
	/// </summary>
	public class TestDatabase : IDisposable
	{
		private string m_OldDirectory;
		public string Folder;
		public SchemaTree Schema;
		public DBRunner Runner;

		public TestDatabase()
		{
			// The data file name is fixed, so each instance gets a folder of its own. The current
			// directory is process-wide, which is why test parallelization is off for the
			// assembly.
			m_OldDirectory = Environment.CurrentDirectory;
			Folder = Path.Combine(Path.GetTempPath(), "sharpclaw-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Environment.CurrentDirectory = Folder;

			Schema = CoreObjects.CreateNewDataFile(CoreObjects.BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName));
			Runner = new DBRunner(Schema);
		}

		public RowSet Run(string query)
		{
			return Runner.ExecuteQuery(query);
		}

		/// <summary>The rows of a SELECT, each as its values joined by spaces.</summary>
		public List<string> Rows(string query)
		{
			RowSet rs = Run(query);
			// Checking the message makes a failed query fail the test instead of returning no
			// rows.
			Assert.Equal("Command successful.", rs.Message.ToString());

			List<string> rows = new List<string>();
			rs.CreateCursor();
			while (!rs.End)
			{
				string[] values = new string[rs.NumColumns];
				for (int i = 0; i < values.Length; i++)
					values[i] = rs[i].ToString().TrimEnd('\0');
				rows.Add(string.Join(" ", values));
				rs.MoveNext();
			}
			return rows;
		}

		public void CreateTestTable()
		{
			// TestTable has id int and name char(40), with rows 1 alpha, 2 beta and 3 gamma.
			Assert.Equal("Successfully created table.", Run("create table TestTable (id int null, name char(40) null )").Message.ToString());
			Run("insert into TestTable(id, name) values(1, 'alpha')");
			Run("insert into TestTable(id, name) values(2, 'beta')");
			Run("insert into TestTable(id, name) values(3, 'gamma')");
		}

		public void Dispose()
		{
			// The writer thread must stop before the folder holding its file is deleted.
			Schema.ShutDown();
			Environment.CurrentDirectory = m_OldDirectory;
			Directory.Delete(Folder, true);
		}
	}
}
