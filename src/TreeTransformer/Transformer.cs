/*
 * Checks a parsed command tree against the schema and rewrites it before execution. Transform
 * moves the tree's cursor to the command node and sends the tree to the method for that command
 * type. Insert and query import turn the column and value lists into a RowSet and attach it to the
 * tree. Select, update and create table look up their table and columns in the schema. Every
 * method moves the tree's shared current-node cursor, so each step relies on where the previous
 * step left it.
 */
using System;
using ParseTrees;
using Schema;
using DataUnits;
using RowSetObjects;

namespace TreeTransformer {

	public class Transformer {
		public static ParseTree Transform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			//get to beginning
			p_tree.SetCurrentNodeToRoot();
			p_tree.DescendRightBranch();
			switch (p_tree.CurrentNode.Type) {
				case TreeNodeTypes.INSERT_COMMAND:
					return _insertTransform(p_tree, st, database);
				case TreeNodeTypes.SELECT_COMMAND:
					return _selectTransform(p_tree, st, database);
				case TreeNodeTypes.UPDATE_COMMAND:
					return _updateTransform(p_tree, st, database);
				case TreeNodeTypes.DELETE_COMMAND:
					return _deleteTransform(p_tree, st, database);
				case TreeNodeTypes.QUERY_IMPORT:
					return _insertTransform(p_tree, st, database);
				case TreeNodeTypes.CREATE_COMMAND:
					return _createTransform(p_tree, st, database);
			}
			// Command types not listed above get a new empty tree, not the input tree.
			return new ParseTree();
		}
		/// <summary>
		/// Expects the cursor path command, then object name, then a list node whose LeftChild
		/// starts a chain of column names and whose RightChild starts a matching chain of values,
		/// both linked through RightChild.
		/// </summary>
		private static ParseTree _insertTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			p_tree.DescendRightBranch();
			DBChar object_name = (DBChar)p_tree.CurrentNode.Value;
			ObjectNode object_node = st.GetObjectNode(database, object_name);
			RowSet row_set=st.GetObjectNode(database,object_name).MakeRowSet();
			
			p_tree.DescendRightBranch();
			if (p_tree.CurrentNode.LeftChild==null) {	
				//default values: the table's columns in their order, each blank (0 for INT) when no values are given
				p_tree.CurrentNode.LeftChild=_defaultList(object_node.FirstChild,false);
				// Blank values are only filled in when both lists are missing; values given
				// without columns are paired with the table's columns in schema order.
				if (p_tree.CurrentNode.RightChild==null) {
					p_tree.CurrentNode.RightChild=_defaultList(object_node.FirstChild,true);
				}
			}
			{
				// INTERNAL_ID always goes in first, ahead of the listed columns.
				row_set.InsertColumn(object_name,"INTERNAL_ID",(DBInt)0);//internal_id must be zero, if it's not then it's not set...
				// Both chains are consumed in step, one node each per pass, until the column chain
				// runs out.
				while (p_tree.CurrentNode.LeftChild!=null) {
					ColumnNode column=st.GetColumnNode(object_node,(DBChar)p_tree.CurrentNode.LeftChild.Value);
					if (column!=null) {
						DBDataType data_type=(DBDataType)p_tree.CurrentNode.RightChild.Value;
						if (data_type.Type==DBTypes.CHAR && data_type.Length<column.Length) {
							// For example, a column of length 10 and a 4-byte value get 6 zero
							// bytes appended, giving 10 bytes. Longer values are left as they are.
							data_type=(DBChar)data_type+new DBChar(new byte[Convert.ToInt32(column.Length-data_type.Length)]);
						}
						row_set.InsertColumn(object_name,(DBChar)p_tree.CurrentNode.LeftChild.Value,data_type);
						p_tree.CurrentNode.LeftChild=p_tree.CurrentNode.LeftChild.RightChild;
						p_tree.CurrentNode.RightChild=p_tree.CurrentNode.RightChild.RightChild;
					}
					else {
						// Any unknown column aborts the whole insert.
						throw new SchemaException("Column not found in schema.");
					}
				}
			}
			ParseTreeNode r_node=new ParseTreeNode(TreeNodeTypes.ROWSET,ParseTree.INSERT_ROWSET,row_set);
			// The spent value-chain slot is reused to hold the ROWSET node.
			p_tree.CurrentNode.RightChild=r_node;
			return p_tree;
		}
		/// <summary>
		/// Walks the schema columns through NextNode and builds a RightChild-linked chain of COLUMN
		/// name nodes, or empty CHAR values when blank_values is true. A null column ends the
		/// chain.
		/// </summary>
		private static TreeNode _defaultList(SchemaTreeNode column, bool blank_values) {
			if (column==null) {
				return null;
			}
			TreeNode node=blank_values ? new ParseTreeNode(TreeNodeTypes.TYPE_CHAR,ParseTree.INSERT_VALUE,new DBChar("")) : new ParseTreeNode(TreeNodeTypes.COLUMN,ParseTree.INSERT_COLUMN,column.Name);
			node.RightChild=_defaultList(column.NextNode,blank_values);
			return node;
		}
		private static ParseTree _selectTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			p_tree.SetCurrentToSubNodeType(p_tree.CurrentNode,TreeNodeTypes.TABLE);			
			DBChar object_name = (DBChar)p_tree.CurrentNode.Value;
			
			ObjectNode object_node = st.GetObjectNode(database, object_name);
			if (object_node==null) {
				throw new SchemaException("Object/table '"+object_name.ToString()+ "' not found in schema.");
			}
			// Select columns sit as a chain of COLUMN ancestors above the TABLE node, so the walk
			// climbs until it reaches a node of another type.
			p_tree.AscendToNodeType(TreeNodeTypes.COLUMN);
			while (p_tree.CurrentNode.Type==TreeNodeTypes.COLUMN) {
				//check every column is valid in object
				st.GetColumnNode(object_node,(DBChar)p_tree.CurrentNode.Value);
				p_tree.Ascend();
			}
			return p_tree;
		}
		private static ParseTree _updateTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			// The search starts from the root here, not from the command node.
			p_tree.SetCurrentToSubNodeType(p_tree.Root,TreeNodeTypes.TABLE);
			DBChar object_name = (DBChar)p_tree.CurrentNode.Value;
			ObjectNode object_node = st.GetObjectNode(database, object_name);
			if (object_node==null) {
				throw new SchemaException("Object/table '"+object_name.ToString()+ "' not found in schema.");
			}
			//now check all value sizes are less than column sizes
			p_tree.SetCurrentToSubNodeType(p_tree.Root,TreeNodeTypes.COLUMNS_VALUES);
			// Each pass steps to a column id node, whose RightChild holds the value, and then to
			// that value. The loop continues while the value has a right child. At least one pair
			// is assumed.
			do {
				p_tree.DescendRightBranch();//GOTO ID
				ColumnNode column=st.GetColumnNode(object_node,(DBChar)p_tree.CurrentNode.Value);
				if (p_tree.CurrentNode.RightChild.Value is DBChar) {
					DBChar char_value=(DBChar)p_tree.CurrentNode.RightChild.Value;
					// With a column of length 8, a 10-byte value throws, while a 5-byte value is
					// resized to 8.
					if (char_value.Length>column.Length) {
						throw new SchemaException("Value "+char_value.ToString()+" exceeds column length");
					}
					char_value.SetLength(Convert.ToInt32(column.Length));//if smaller then set length accordingly which will set the unused space to '0' values
				}
				p_tree.DescendRightBranch();//GOTO VALUE
			}
			while (p_tree.CurrentNode.RightChild!=null);
			return p_tree;
		}	
		private static ParseTree _deleteTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			// Delete commands pass through unchanged.
			return p_tree;
		}
		private static ParseTree _createTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			p_tree.DescendRightBranch();//CREATE, object[database/table]
			switch (p_tree.CurrentNode.Type) {
				case TreeNodeTypes.TABLE:
					return _createTableTransform(p_tree, st, database);
				case TreeNodeTypes.DATABASE:
					return _createDatabaseTransform(p_tree, st, database);
			}
			return p_tree;
		}
		private static ParseTree _createTableTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			DBChar object_name = (DBChar)p_tree.CurrentNode.Value;
			// The tree is returned unchanged when the name is free.
			if (!st.ObjectExists(database.Name,object_name)) {
				return p_tree;
			}
			throw new SchemaException("Table name already exists in database.");
		}
		private static ParseTree _createDatabaseTransform(ParseTree p_tree, SchemaTree st, DatabaseNode database) {
			return p_tree;
		}
	}
}
