/*
 * Runs a parsed SQL statement against a schema tree and one database, and returns a row set that
 * holds the results and a status message. Execute puts the tree's cursor on the command node and
 * picks a handler by the command type. Each handler walks the parse tree by moving that one shared
 * cursor, so the order of the descend, ascend and seek calls matters. Update and delete share a
 * scan-and-filter step and then write back by each row's INTERNAL_ID. Table creation adds catalog
 * rows by building SQL text and running it again through this same scanner, parser, transformer
 * and Execute path.
 */
using System;

using ParseTrees;             // The parse tree library.
using RowSetObjects;          // The row set library.
using Schema;                 // The schema library.
using DataUnits;
using SQLParser;
using TreeTransformer;

namespace Executor
{
		public class QueryExecutor
		{
			public RowSet Execute(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				// The command sits at the root's right child, and every handler expects the cursor
				// to start on it.
				p_tree.SetCurrentNodeToRoot();
				p_tree.DescendRightBranch();
				switch (p_tree.CurrentNode.Type)
				{
				case TreeNodeTypes.INSERT_COMMAND:
					return _insert(p_tree, st, database);
				case TreeNodeTypes.SELECT_COMMAND:
					return _select(p_tree, st, database);
				case TreeNodeTypes.UPDATE_COMMAND:
					return _update(p_tree, st, database);
				case TreeNodeTypes.DELETE_COMMAND:
					return _delete(p_tree, st, database);
				case TreeNodeTypes.CREATE_COMMAND:
					return _create(p_tree, st, database);
				default:
					throw new Exception("An exception occurred executing the query.");
				}
			}

			private RowSet _insert(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType(p_tree.CurrentNode, TreeNodeTypes.TABLE);
				DBChar objectName = (DBChar)p_tree.CurrentNode.Value;
				// The search starts from the TABLE node the cursor just moved to, so the ROWSET
				// must lie under TABLE, not beside it.
				p_tree.SetCurrentToSubNodeType(p_tree.CurrentNode, TreeNodeTypes.ROWSET);
				RowSet rowSet = (RowSet)p_tree.CurrentNode.Value;
				rowSet.CreateCursor();

				while (!rowSet.End)
				{
					// The object node is looked up again for each row, and each row is inserted as
					// raw bytes.
					st.GetObjectNode(database, objectName).InsertRow(0, rowSet.GetRowBytes());
					rowSet.MoveNext();
				}

				rowSet.Message = "Insert successful.";

				return rowSet;
			}

			private RowSet _select(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType(p_tree.CurrentNode, TreeNodeTypes.TABLE);
				DBChar objectName = (DBChar)p_tree.CurrentNode.Value;
				RowSet rowSet = st.GetObjectNode(database, objectName).FullScan();
				// Moving to TABLE moved the cursor away, so it must climb back before WHERE is
				// searched under the command.
				p_tree.AscendToNodeType(TreeNodeTypes.SELECT_COMMAND);

				if (p_tree.CurrentNode.SubTreeNodeTypeExists(TreeNodeTypes.WHERE))
				{
					// The logic tree filters the full scan, so only matching rows go on to
					// projection.
					p_tree.SetCurrentToSubNodeType(p_tree.Root.RightChild, TreeNodeTypes.WHERE);

					if (p_tree.CurrentNode != null)
					{
						LogicTree lTree = (LogicTree)p_tree.CurrentNode.Value;
						rowSet = lTree.EvaluateRowSet(rowSet);
					}
				}

				// After a WHERE match the cursor rests on the WHERE node, so it has to climb back
				// before the column list is read.
				if (p_tree.CurrentNode.Type != TreeNodeTypes.SELECT_COMMAND)
				{
					p_tree.AscendToNodeType(TreeNodeTypes.SELECT_COMMAND);
				}

				// Listed columns form a right-branch chain under the command, and they are copied
				// in that order until the first node that is not a COLUMN. With no list, every
				// scanned column except the first is returned.
				if (p_tree.CurrentNode.RightChild.Type == TreeNodeTypes.COLUMN)
				{
					p_tree.DescendRightBranch();
					RowSet newRowSet = new RowSet();

					while (p_tree.CurrentNode.Type == TreeNodeTypes.COLUMN)
					{
						rowSet.CopyColumnToRowSet(objectName, (DBChar)p_tree.CurrentNode.Value, newRowSet);
						p_tree.DescendRightBranch();
					}

					rowSet = newRowSet;
				}
				else
				{
					rowSet.DeleteFirstColumn();
				}

				rowSet.Message = "Command successful.";

				return rowSet;
			}

			private RowSet _update(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				RowSet rowSet = _genericSelect(p_tree, st, database);
				// The table is sought from the root, because the shared scan can leave the cursor
				// on either QUERY or WHERE.
				p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.TABLE);
				DBChar objectName = (DBChar)p_tree.CurrentNode.Value;

				rowSet.CreateCursor();

				while (!rowSet.End)
				{
					// The assignment walk moves the cursor, so it seeks COLUMNS_VALUES again for
					// each row.
					p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.COLUMNS_VALUES);

					// The chain alternates name and value nodes. For SET A=1, B=2 the chain is
					// COLUMNS_VALUES→A→1→B→2. The first pass sets A and stops on 1, whose right
					// child is B. The second sets B and stops on 2, which has no right child, so
					// the loop ends.
					do
					{
						p_tree.DescendRightBranch();
						rowSet[(DBChar)p_tree.CurrentNode.Value] = 
							(DBDataType)p_tree.CurrentNode.RightChild.Value;
						p_tree.DescendRightBranch();
					}
					while (p_tree.CurrentNode.RightChild != null);

					rowSet.MoveNext();
				}

				// Writing back is a second pass over the same set, so the cursor is rewound first.
				rowSet.MoveFirst();

				while (!rowSet.End)
				{
					st.GetObjectNode(database, objectName)
						.UpdateRow((DBInt)rowSet["INTERNAL_ID"], rowSet.GetRowBytes());
					rowSet.MoveNext();
				}

				rowSet.Message = "Update successful.";

				return rowSet;
			}

			private RowSet _delete(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				RowSet rowSet = _genericSelect(p_tree, st, database);
				p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.TABLE);
				// The object node is looked up once and reused for every deletion.
				ObjectNode objectNode = st.GetObjectNode(database, (DBChar)p_tree.CurrentNode.Value);
				rowSet.CreateCursor();

				while(!rowSet.End)
				{
					objectNode.DeleteRow((DBInt)rowSet["INTERNAL_ID"]);
					rowSet.MoveNext();
				}

				rowSet.Message = "Delete successful.";

				return rowSet;
			}

			private RowSet _genericSelect(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType(p_tree.CurrentNode, TreeNodeTypes.TABLE);
				DBChar objectName = (DBChar)p_tree.CurrentNode.Value;
				RowSet rowSet = st.GetObjectNode(database, objectName).FullScan();
				// This climbs to QUERY rather than to a command type, so update and delete can
				// both use it. No projection is done, so INTERNAL_ID stays available.
				p_tree.AscendToNodeType(TreeNodeTypes.QUERY);

				if (p_tree.CurrentNode.SubTreeNodeTypeExists(TreeNodeTypes.WHERE))
				{
					p_tree.SetCurrentToSubNodeType(p_tree.Root.RightChild, TreeNodeTypes.WHERE);

					if (p_tree.CurrentNode != null)
					{
						LogicTree lTree = (LogicTree)p_tree.CurrentNode.Value;
						rowSet = lTree.EvaluateRowSet(rowSet);
					}
				}

				return rowSet;
			}

			private RowSet _executePrivateQuery(string sql_stmt, SchemaTree st, DatabaseNode database)
			{
				Scanner scanner = new Scanner(sql_stmt);
				Parser parser = new Parser();
				ParseTree parseTree = parser.Parse(scanner.Scan());
				parseTree = Transformer.Transform(parseTree, st, database);

				// The nested Execute moves the cursor of the new tree only, so the caller's tree
				// keeps its position.
				return Execute(parseTree, st, database);
			}

			private RowSet _create(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				// The cursor lands on TABLE or DATABASE, and the handler reads the name from that
				// node.
				p_tree.DescendRightBranch();

				switch (p_tree.CurrentNode.Type)
				{
				case TreeNodeTypes.TABLE:
					return _createTable(p_tree, st, database);
				case TreeNodeTypes.DATABASE:
					return _createDatabase(p_tree, st, database);
				default:
					throw new Exception("An exception occurred executing the query.");
				}
			}

			private RowSet _createDatabase(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				DBChar databaseName = (DBChar)p_tree.CurrentNode.Value;
				p_tree.DescendRightBranch();
				DBChar fileName = (DBChar)p_tree.CurrentNode.Value;
				// The data file is made in the current database's path before the new node is
				// registered.
				StorageManager.FileManager.CreateDataFile(database.FilePath, fileName);

				SchemaTreeNode lastDatabase = database;
				// The new ID is one more than the ID of the last node in the chain from this
				// database. If that node has ID 3, the new database gets 4.
				for (; lastDatabase.NextNode != null; lastDatabase = lastDatabase.NextNode);
				st.InsertDatabaseNode(new DatabaseNode(lastDatabase.ID + 1, databaseName, database.FilePath, fileName));

				RowSet databaseCreatedMessage = new RowSet();
				databaseCreatedMessage.Message = "Successfully created database.";

				return databaseCreatedMessage;
			}

			private RowSet _createTable(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				// The object ID is unique within the database. The index ID is unique within the
				// DB_INDEXES object, and column IDs are unique within the new object.
				DBInt objectID = st.CreateUniqueID(database);
				DBChar objectName = (DBChar)p_tree.CurrentNode.Value;
				ObjectNode objectNode = new ObjectNode(objectID, objectName, database);
				st.InsertObjectNode(database.Name, objectNode);
				objectNode.CreateNewIndex();
				string sql_stmt = "INSERT INTO DB_OBJECTS(ID, NAME) VALUES(" + objectID + ", '" + objectNode.Name + "')";
				_executePrivateQuery(sql_stmt, st, database);
				DBInt indexID = st.CreateUniqueID(st.GetObjectNode(database, "DB_INDEXES"));
				sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(" + indexID + ", " +
					objectNode.ID + ", 0, '" + objectNode.Name +	"', '" + objectNode.IndexRoot.ToDBChar().ToString().Replace("'", "''") + "')";
				_executePrivateQuery(sql_stmt, st, database);

				while (p_tree.CurrentNode.RightChild != null)
				{	
					p_tree.DescendRightBranch();
					DBChar columnName = (DBChar)p_tree.CurrentNode.Value;
					p_tree.DescendRightBranch();
					DBChar typeName = (DBChar)p_tree.CurrentNode.Value;
					// Each column's type must exist in DB_TYPES, and if it is missing an exception
					// is thrown.
					RowSet rowSet = _executePrivateQuery("SELECT ID, LENGTH FROM DB_TYPES WHERE NAME='" + typeName + "'", st, database);
					rowSet.CreateCursor();
					DBInt typeLength = 0;
					DBInt typeID = 0;

					if (!rowSet.End)
					{
						typeLength = (DBInt)rowSet["LENGTH"];
						typeID = (DBInt)rowSet["ID"];
					}
					else
					{
						throw new Exception("Type '" + typeName + "' not found.");
					}

					// An integer node after the type name replaces the length from the catalog.
					// For example, a catalog length of 10 with 40 written stores 40 in both the
					// column node and DB_COLUMNS.
					if (p_tree.CurrentNode.RightChild.Type == TreeNodeTypes.TYPE_INTEGER)
					{
						p_tree.DescendRightBranch();
						typeLength = (DBInt)p_tree.CurrentNode.Value;
					}

					DBInt columnID = st.CreateUniqueID(objectNode);
					st.InsertColumnNode(database.Name, objectNode.Name, new ColumnNode(columnID, columnName, typeID, typeLength, objectNode));
					// The cursor moves one node further before the loop tests for another column
					// and descends again.
					p_tree.DescendRightBranch();

					sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(" + columnID + ", " + 
						objectNode.ID + ", '" + columnName + "', " + typeID + ", " + typeLength + ")";
					_executePrivateQuery(sql_stmt, st, database);
				} 

				RowSet tableCreatedMessage = new RowSet();
				tableCreatedMessage.Message = "Successfully created table.";

				return tableCreatedMessage;
			}
		}
}
