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
				p_tree.SetCurrentNodeToRoot();
				p_tree.DescendRightBranch();
				switch (((TreeNode)p_tree.CurrentNode).Type)
				{
				case TreeNodeTypes.INSERT:
					return _insert(p_tree, st, database);
				case TreeNodeTypes.SELECT:
					return _select(p_tree, st, database);
				case TreeNodeTypes.UPDATE:
					return _update(p_tree, st, database);
				case TreeNodeTypes.DELETE:
					return _delete(p_tree, st, database);
				case TreeNodeTypes.CREATE:
					return _create(p_tree, st, database);
				default:
					throw new Exception("An exception occurred executing the query.");
				}
			}

			private RowSet _insert(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType((TreeNode)p_tree.CurrentNode, TreeNodeTypes.OBJECT_NAME);
				DBChar oBJECT_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				p_tree.SetCurrentToSubNodeType((TreeNode)p_tree.CurrentNode, TreeNodeTypes.ROW_SET);
				RowSet rowSet = (RowSet)((TreeNode)p_tree.CurrentNode).Value;
				rowSet.CreateCursor();

				while (!rowSet.End)
				{
					st.GetObjectNode(database, oBJECT_NAME).InsertRow((DBInt)0, rowSet.GetRowBytes());
					rowSet.MoveNext();
				}

				rowSet.Message = (DBChar)"Insert successful.";

				return rowSet;
			}

			private RowSet _select(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType((TreeNode)p_tree.CurrentNode, TreeNodeTypes.SELECT_OBJECT);
				DBChar oBJECT_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				RowSet rowSet = st.GetObjectNode(database, oBJECT_NAME).FullScan();
				p_tree.AscendToNodeType(TreeNodeTypes.SELECT);

				if (((TreeNode)p_tree.CurrentNode).SubTreeNodeTypeExists(TreeNodeTypes.WHERE_CLAUSE))
				{
					p_tree.SetCurrentToSubNodeType(p_tree.Root.RightChild, TreeNodeTypes.WHERE_CLAUSE);

					if (p_tree.CurrentNode != null)
					{
						LogicTree lTree = (LogicTree)((TreeNode)p_tree.CurrentNode).Value;
						rowSet = lTree.EvaluateRowSet(rowSet);
					}
				}

				if (((TreeNode)p_tree.CurrentNode).Type != TreeNodeTypes.SELECT)
				{
					p_tree.AscendToNodeType(TreeNodeTypes.SELECT);
				}

				if (((TreeNode)p_tree.CurrentNode).RightChild.Type == TreeNodeTypes.COLUMN_NAME)
				{
					p_tree.DescendRightBranch();
					RowSet newRowSet = new RowSet();

					while (((TreeNode)p_tree.CurrentNode).Type == TreeNodeTypes.COLUMN_NAME)
					{
						rowSet.CopyColumnToRowSet(oBJECT_NAME, (DBChar)((TreeNode)p_tree.CurrentNode).Value, newRowSet);
						p_tree.DescendRightBranch();
					}

					rowSet = newRowSet;
				}
				else
				{
					rowSet.DeleteFirstColumn();
				}

				rowSet.Message = (DBChar)"Command successful.";

				return rowSet;
			}

			private RowSet _update(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				RowSet rowSet = _genericSelect(p_tree, st, database);
				p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.OBJECT_NAME);
				DBChar oBJECT_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;

				rowSet.CreateCursor();

				while (!rowSet.End)
				{
					p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.SET);

					do
					{
						p_tree.DescendRightBranch();
						rowSet[(DBChar)((TreeNode)p_tree.CurrentNode).Value] = 
							(DBDataType)((TreeNode)p_tree.CurrentNode).RightChild.Value;
						p_tree.DescendRightBranch();
					}
					while (((TreeNode)p_tree.CurrentNode).RightChild != null);

					rowSet.MoveNext();
				}

				rowSet.MoveFirst();

				while (!rowSet.End)
				{
					st.GetObjectNode(database, oBJECT_NAME)
						.UpdateRow((DBInt)rowSet[(DBChar)"INTERNAL_ID"], rowSet.GetRowBytes());
					rowSet.MoveNext();
				}

				rowSet.Message = (DBChar)"Update successful.";

				return rowSet;
			}

			private RowSet _delete(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				RowSet rowSet = _genericSelect(p_tree, st, database);
				p_tree.SetCurrentToSubNodeType(p_tree.Root, TreeNodeTypes.OBJECT_NAME);
				ObjectNode objectNode = st.GetObjectNode(database, (DBChar)((TreeNode)p_tree.CurrentNode).Value);
				rowSet.CreateCursor();

				while(!rowSet.End)
				{
					objectNode.DeleteRow((DBInt)rowSet[(DBChar)"INTERNAL_ID"]);
					rowSet.MoveNext();
				}

				rowSet.Message = (DBChar)"Delete successful.";

				return rowSet;
			}

			private RowSet _genericSelect(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.SetCurrentToSubNodeType((TreeNode)p_tree.CurrentNode, TreeNodeTypes.OBJECT_NAME);
				DBChar oBJECT_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				RowSet rowSet = st.GetObjectNode(database, oBJECT_NAME).FullScan();
				p_tree.AscendToNodeType(TreeNodeTypes.STATEMENT);

				if (((TreeNode)p_tree.CurrentNode).SubTreeNodeTypeExists(TreeNodeTypes.WHERE_CLAUSE))
				{
					p_tree.SetCurrentToSubNodeType(p_tree.Root.RightChild, TreeNodeTypes.WHERE_CLAUSE);

					if (p_tree.CurrentNode != null)
					{
						LogicTree lTree = (LogicTree)((TreeNode)p_tree.CurrentNode).Value;
						rowSet = lTree.EvaluateRowSet(rowSet);
					}
				}

				return rowSet;
			}

			private RowSet _executePrivateQuery(string sql_stmt, SchemaTree st, DatabaseNode database)
			{
				Scanner sSE_LEXER = new Scanner(sql_stmt);
				Parser sSE_PARSER = new Parser();
				ParseTree parseTree = sSE_PARSER.Parse(sSE_LEXER.Scan());
				parseTree = Transformer.Transform(parseTree, st, database);

				return Execute(parseTree, st, database);
			}

			private RowSet _create(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				p_tree.DescendRightBranch();

				switch (((TreeNode)p_tree.CurrentNode).Type)
				{
				case TreeNodeTypes.OBJECT_NAME:
					return _createTable(p_tree, st, database);
				case TreeNodeTypes.DATABASE_NAME:
					return _createDatabase(p_tree, st, database);
				default:
					throw new Exception("An exception occurred executing the query.");
				}
			}

			private RowSet _createDatabase(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				DBChar dATABASE_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				p_tree.DescendRightBranch();
				DBChar fILE_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				StorageManager.FileManager.CreateDataFile(database.FilePath, fILE_NAME);

				SchemaTreeNode lAST_DATABASE = database;
				for (; lAST_DATABASE.NextNode != null; lAST_DATABASE = lAST_DATABASE.NextNode);
				st.InsertDatabaseNode(new DatabaseNode(lAST_DATABASE.ID + 1, dATABASE_NAME, database.FilePath, fILE_NAME));

				RowSet dATABASE_CREATED_MESSAGE = new RowSet();
				dATABASE_CREATED_MESSAGE.Message = (DBChar)"Successfully created database.";

				return dATABASE_CREATED_MESSAGE;
			}

			private RowSet _createTable(ParseTree p_tree, SchemaTree st, DatabaseNode database)
			{
				DBInt oBJECT_ID = st.CreateUniqueID(database);
				DBChar oBJECT_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
				ObjectNode objectNode = new ObjectNode(oBJECT_ID, oBJECT_NAME, database);
				st.InsertObjectNode(database.Name, objectNode);
				objectNode.CreateNewIndex();
				string sql_stmt = "INSERT INTO DB_OBJECTS(ID, NAME) VALUES(" + oBJECT_ID + ", '" + objectNode.Name + "')";
				_executePrivateQuery(sql_stmt, st, database);
				DBInt indexID = st.CreateUniqueID(st.GetObjectNode(database, (DBChar)"DB_INDEXES"));
				sql_stmt = "INSERT INTO DB_INDEXES(ID, OBJ_ID, COL_ID, NAME, ROOT) VALUES(" + indexID + ", " +
					objectNode.ID + ", 0, '" + objectNode.Name +	"', '" + objectNode.IndexRoot.ToDBChar() + "')";
				_executePrivateQuery(sql_stmt, st, database);

				while (((TreeNode)p_tree.CurrentNode).RightChild != null)
				{	
					p_tree.DescendRightBranch();
					DBChar cOLUMN_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
					p_tree.DescendRightBranch();
					DBChar tYPE_NAME = (DBChar)((TreeNode)p_tree.CurrentNode).Value;
					RowSet rowSet = _executePrivateQuery("SELECT ID, LENGTH FROM DB_TYPES WHERE NAME='" + tYPE_NAME + "'", st, database);
					rowSet.CreateCursor();
					DBInt tYPE_LENGTH = (DBInt)0;
					DBInt tYPE_ID = (DBInt)0;

					if (!rowSet.End)
					{
						tYPE_LENGTH = (DBInt)rowSet[(DBChar)"LENGTH"];
						tYPE_ID = (DBInt)rowSet[(DBChar)"ID"];
					}
					else
					{
						throw new Exception("Type '" + tYPE_NAME + "' not found.");
					}

					if (((TreeNode)p_tree.CurrentNode).RightChild.Type == TreeNodeTypes.INTEGER_LITERAL)
					{
						p_tree.DescendRightBranch();
						tYPE_LENGTH = (DBInt)((TreeNode)p_tree.CurrentNode).Value;
					}

					DBInt cOLUMN_ID = st.CreateUniqueID(objectNode);
					st.InsertColumnNode(database.Name, objectNode.Name, new ColumnNode(cOLUMN_ID, cOLUMN_NAME, tYPE_ID, tYPE_LENGTH, objectNode));
					p_tree.DescendRightBranch();

					sql_stmt = "INSERT INTO DB_COLUMNS(ID, OBJ_ID, NAME, TYPE, LENGTH) VALUES(" + cOLUMN_ID + ", " + 
						objectNode.ID + ", '" + cOLUMN_NAME + "', " + tYPE_ID + ", " + tYPE_LENGTH + ")";
					_executePrivateQuery(sql_stmt, st, database);
				} 

				RowSet tABLE_CREATED_MESSAGE = new RowSet();
				tABLE_CREATED_MESSAGE.Message = (DBChar)"Successfully created table.";

				return tABLE_CREATED_MESSAGE;
			}
		}
}
