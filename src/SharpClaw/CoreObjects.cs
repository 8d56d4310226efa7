/*
 * Creates and reopens the single database file, keeping an in-memory SchemaTree in step with the
 * catalog tables stored inside it. BuildBootstrapSchema builds a tree by hand that describes only
 * the four catalog tables: DB_OBJECTS, DB_INDEXES, DB_COLUMNS and DB_TYPES. CreateNewDataFile
 * takes such a tree, creates and opens the file, and gives each catalog table an index. It then
 * writes the catalog's description of itself into those tables by running SQL inserts through
 * _executeAdHocInsert. LoadDataFile goes the other way: it opens the file with a fresh bootstrap
 * tree, reads the catalog back with queries and builds a second tree for every table the catalog
 * lists.
 */
using System;
using RowSetObjects;
using StorageManager;
using DataUnits;
using Schema;
using Executor;
using ParseTrees;
using TreeTransformer;
using SQLParser;

namespace SharpClaw
{
	public class CoreObjects
	{
		public CoreObjects()
		{
		}

		/// <summary>
		/// The tree must already describe DB_MAIN and the four catalog tables, as
		/// BuildBootstrapSchema's tree does; the same tree is filled in and returned.
		/// </summary>
		public static SchemaTree CreateNewDataFile(SchemaTree st)
		{
			// Assert that st is not null
			if (st == null)
			{
				throw new Exception("Null schema tree passed to CreateNewDataFile");
			}

			// First thing we need to do is create the actual data file.
			StorageManager.FileManager.CreateDataFile(st.GetDatabaseNode("DB_MAIN").FilePath,st.GetDatabaseNode("DB_MAIN").FileName);
			st.GetDatabaseNode("DB_MAIN").OpenDataFile();

			// Create the indexes for the first four tables.
			st.GetObjectNode("DB_MAIN","DB_OBJECTS").CreateNewIndex();
			st.GetObjectNode("DB_MAIN","DB_INDEXES").CreateNewIndex();
			st.GetObjectNode("DB_MAIN","DB_COLUMNS").CreateNewIndex();
			st.GetObjectNode("DB_MAIN","DB_TYPES").CreateNewIndex();

			// Insert records into the system tables manually.
			_executeAdHocInsert("INSERT INTO DB_OBJECTS(ID, NAME) VALUES(0, 'DB_OBJECTS')", st);
			_executeAdHocInsert("INSERT INTO DB_OBJECTS(ID, NAME) VALUES(1, 'DB_INDEXES')", st);
			_executeAdHocInsert("INSERT INTO DB_OBJECTS(ID, NAME) VALUES(2, 'DB_COLUMNS')", st);
			_executeAdHocInsert("INSERT INTO DB_OBJECTS(ID, NAME) VALUES(3, 'DB_TYPES')", st);

			DBChar sql_stmt;
			// The index root is turned into a DBChar and quoted into the statement, so the ROOT
			// column receives it as a string literal.
			sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(0, 0, 0, 'IDX_OBJECTS', '" + st.GetObjectNode(st.GetDatabaseNode("DB_MAIN"),"DB_OBJECTS").IndexRoot.ToDBChar() + "')" ;
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(1, 1, 0, 'IDX_INDEXES', '" + st.GetObjectNode(st.GetDatabaseNode("DB_MAIN"),"DB_INDEXES").IndexRoot.ToDBChar() + "')" ;
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(2, 2, 0, 'IDX_COLUMNS', '" + st.GetObjectNode(st.GetDatabaseNode("DB_MAIN"),"DB_COLUMNS").IndexRoot.ToDBChar() + "')" ;
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(3, 3, 0, 'IDX_TYPES', '" + st.GetObjectNode(st.GetDatabaseNode("DB_MAIN"),"DB_TYPES").IndexRoot.ToDBChar() + "')" ;
			_executeAdHocInsert(sql_stmt, st);

			// DB_COLUMNS rows are keyed by OBJ_ID plus a column ID that starts at 0 within each
			// table. For example, (4, 1, 'ROOT') is the fifth column of object 1, DB_INDEXES. TYPE
			// is the DBTypes code written into the SQL text.
			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(0, 0, 'ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(1, 0, 'NAME', " + DBTypes.CHAR + ", 32)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(0, 1, 'ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(1, 1, 'OBJ_ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(2, 1, 'COL_ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(3, 1, 'NAME', " + DBTypes.CHAR + ", 32)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(4, 1, 'ROOT', " + DBTypes.ADDRESS + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(0, 2, 'ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(1, 2, 'OBJ_ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(2, 2, 'NAME', " + DBTypes.CHAR + ", 32)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(3, 2, 'TYPE', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(4, 2, 'LENGTH', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(0, 3, 'ID', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(1, 3, 'NAME', " + DBTypes.CHAR + ", 32)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(2, 3, 'LENGTH', " + DBTypes.INTEGER + ", 4)";
			_executeAdHocInsert(sql_stmt, st);

			// DB_TYPES rows use the DBTypes codes as their IDs, so the TYPE values stored in
			// DB_COLUMNS refer to these rows; four types are listed here: SHORT, INT, LONG and
			// CHAR.
			sql_stmt = "INSERT INTO DB_TYPES(ID, NAME, LENGTH) VALUES(" + DBTypes.SHORT + ", 'SHORT', 2)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_TYPES(ID, NAME, LENGTH) VALUES(" + DBTypes.INTEGER + ", 'INT', 4)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_TYPES(ID, NAME, LENGTH) VALUES(" + DBTypes.LONG + ", 'LONG', 8)";
			_executeAdHocInsert(sql_stmt, st);

			sql_stmt = "INSERT INTO DB_TYPES(ID, NAME, LENGTH) VALUES(" + DBTypes.CHAR + ", 'CHAR', 32)";
			_executeAdHocInsert(sql_stmt, st);

			return st;
		}

		/// <summary>
		/// Runs one statement with its own new parser and executor, binding and executing it
		/// against DB_MAIN in st; the returned row set is not inspected.
		/// </summary>
		private static void _executeAdHocInsert(DBChar sql_stmt, SchemaTree st)
		{
			Parser parser = new Parser();
			QueryExecutor executor = new QueryExecutor();
			Scanner scanner = new Scanner(sql_stmt);

			ParseTree pTree = parser.Parse(scanner.Scan());
			// Transform binds table and column names to nodes in st, which is why the tree must
			// already hold the catalog tables before any insert.
			pTree = Transformer.Transform(pTree, st, st.GetDatabaseNode("DB_MAIN"));

			executor.Execute(pTree, st, st.GetDatabaseNode("DB_MAIN"));
		}

		/// <summary>
		/// Builds the tree without opening a file or creating indexes. The first argument to
		/// InsertObjectNode and InsertColumnNode is database ID 0, and the second argument to
		/// InsertColumnNode is the object ID, so each column goes under the table built just above
		/// it. Column IDs restart at 0 in each table, matching the DB_COLUMNS rows that
		/// CreateNewDataFile writes.
		/// </summary>
		internal static SchemaTree BuildBootstrapSchema(string file_path, string file_name)
		{

			// Create the stand-alone schema tree.
			SchemaTree st = new SchemaTree();
			
			// Create the nodes for the database, objects and columns.
			DatabaseNode dbnDBMain = new DatabaseNode(0, "DB_MAIN", file_path, file_name);
			st.InsertDatabaseNode(dbnDBMain);

			ObjectNode onObjects = new ObjectNode(0, "DB_OBJECTS", dbnDBMain);
			st.InsertObjectNode(0, onObjects);
			ObjectNode onIndexes = new ObjectNode(1, "DB_INDEXES", dbnDBMain);
			st.InsertObjectNode(0, onIndexes);
			ObjectNode onColumns = new ObjectNode(2, "DB_COLUMNS", dbnDBMain);
			st.InsertObjectNode(0, onColumns);
			ObjectNode onTypes = new ObjectNode(3, "DB_TYPES", dbnDBMain);
			st.InsertObjectNode(0, onTypes);

			st.InsertColumnNode(0, 0, new ColumnNode(0, "ID", DBTypes.INTEGER, 4, onObjects));
			st.InsertColumnNode(0, 0, new ColumnNode(1, "NAME", DBTypes.CHAR, 32, onObjects));

			st.InsertColumnNode(0, 1, new ColumnNode(0, "ID", DBTypes.INTEGER, 4, onIndexes));
			st.InsertColumnNode(0, 1, new ColumnNode(1, "OBJ_ID", DBTypes.INTEGER, 4, onIndexes));
			st.InsertColumnNode(0, 1, new ColumnNode(2, "COL_ID", DBTypes.INTEGER, 4, onIndexes));
			st.InsertColumnNode(0, 1, new ColumnNode(3, "NAME", DBTypes.CHAR, 32, onIndexes));
			st.InsertColumnNode(0, 1, new ColumnNode(4, "ROOT", DBTypes.ADDRESS, 4, onIndexes));

			st.InsertColumnNode(0, 2, new ColumnNode(0, "ID", DBTypes.INTEGER, 4, onColumns));
			st.InsertColumnNode(0, 2, new ColumnNode(1, "OBJ_ID", DBTypes.INTEGER, 4, onColumns));
			st.InsertColumnNode(0, 2, new ColumnNode(2, "NAME", DBTypes.CHAR, 32, onColumns));
			st.InsertColumnNode(0, 2, new ColumnNode(3, "TYPE", DBTypes.INTEGER, 4, onColumns));
			st.InsertColumnNode(0, 2, new ColumnNode(4, "LENGTH", DBTypes.INTEGER, 4, onColumns));

			st.InsertColumnNode(0, 3, new ColumnNode(0, "ID", DBTypes.INTEGER, 4, onTypes));
			st.InsertColumnNode(0, 3, new ColumnNode(1, "NAME", DBTypes.CHAR, 32, onTypes));
			st.InsertColumnNode(0, 3, new ColumnNode(2, "LENGTH", DBTypes.INTEGER, 4, onTypes));

			return st;
		}

		/// <summary>
		/// The argument is replaced at once by a fresh bootstrap tree built from StartUp's fixed
		/// path and name, so the tree passed in is not read; the caller shuts its own tree down
		/// first.
		/// </summary>
		public static SchemaTree LoadDataFile(SchemaTree st)
		{
			// Recreate the bootstrap schema tree (which we deleted)
			st = BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName);

			// Get the database node for DB_MAIN
			DatabaseNode dbnDBMain = st.GetDatabaseNode("DB_MAIN");

			// Open the underlying data file.
			dbnDBMain.OpenDataFile();

			// Get the leaf root addresses and load those into object nodes.
			st.GetObjectNode(dbnDBMain, "DB_OBJECTS").LoadIndex(new DBAddress(0, 0));
			// The catalog indexes are loaded from fixed addresses before any query runs, because
			// the DBRunner below reads these tables through them.
			st.GetObjectNode(dbnDBMain, "DB_INDEXES").LoadIndex(new DBAddress(0, 1));
			st.GetObjectNode(dbnDBMain, "DB_COLUMNS").LoadIndex(new DBAddress(0, 2));
			st.GetObjectNode(dbnDBMain, "DB_TYPES").LoadIndex(new DBAddress(0, 3));

			// Now, rebuild the tree.
			DBRunner runner = new DBRunner(st);

			// st2 is a separate tree built only from the stored catalog, so it holds every table
			// listed in DB_OBJECTS, not just the four built-in ones; st serves only to answer the
			// queries below.
			SchemaTree st2 = new SchemaTree();
			
			// Create the nodes for the database, objects and columns.
			DatabaseNode dbnDBMain2 = new DatabaseNode(0, "DB_MAIN", dbnDBMain.FilePath, dbnDBMain.FileName);
			st2.InsertDatabaseNode(dbnDBMain2);

			RowSet rsObjects = runner.ExecuteQuery("SELECT * FROM DB_OBJECTS");
			rsObjects.CreateCursor();

			while (!rsObjects.End)
			{
				// First, create the actual object node.
				st2.InsertObjectNode(dbnDBMain2.Name, new ObjectNode((DBInt)rsObjects["ID"], (DBChar)rsObjects["NAME"], dbnDBMain2));

				// Now retrieve columns for the object.
				RowSet rsColumns = runner.ExecuteQuery("SELECT * FROM DB_COLUMNS WHERE OBJ_ID=" + rsObjects["ID"]);
				// For the row with ID 2, DB_COLUMNS, this fetches the five rows whose OBJ_ID is 2
				// and adds each one as a column of that table.
				rsColumns.CreateCursor();

				while (!rsColumns.End)
				{
					// The column's parent is looked up by name in st2, which works only because
					// the object node was inserted just above.
					st2.InsertColumnNode(dbnDBMain2.Name,
						                 (DBChar)rsObjects["NAME"],
										 new ColumnNode(
											 (DBInt)rsColumns["ID"],
											 (DBChar)rsColumns["NAME"],
											 (DBInt)rsColumns["TYPE"],
											 (DBInt)rsColumns["LENGTH"],
											 st2.GetObjectNode(dbnDBMain2,
											 				   (DBChar)rsObjects["NAME"])));

					rsColumns.MoveNext();
				}

				// Now get the indexes for the object.
				RowSet rsIndexes = runner.ExecuteQuery("SELECT * FROM DB_INDEXES WHERE OBJ_ID=" + rsObjects["ID"]);
				rsIndexes.CreateCursor();

				while (!rsIndexes.End)
				{
					// Populate the index root.
					st2.GetObjectNode(dbnDBMain2, (DBChar)rsObjects["NAME"]).IndexRoot = (DBAddress)rsIndexes["ROOT"];

					rsIndexes.MoveNext();
				}
				
				// Move to next row.
				rsObjects.MoveNext();
			}

			// Kill the bootstrap schema tree
			st.ShutDown();

			// Reopen data file.  We have to do this because st.ShutDown will
			// close the data file.
			st2.GetDatabaseNode("DB_MAIN").OpenDataFile();

			// Iterate the indexes for each object and load the leaf contents.
			st2.GetDatabaseNode("DB_MAIN").LoadIndexes();

			// The returned tree has its file reopened and its indexes loaded; the bootstrap tree
			// st has been shut down and is not used again.
			return st2;

		}
	}
}
