/*
 * Defines the node type codes shared by logic and parse trees, and a ParseTree that is built and
 * walked through a cursor, m_CurrentNode. SetLeftChild and SetRightChild attach a node under the
 * cursor and move the cursor onto it, so repeated calls build a chain downward. Ascend,
 * AscendToNodeType, the Descend methods and the SetCurrent methods reposition the cursor. The
 * cursor must be non-null before a child is set, and Insert does not set it, so
 * SetCurrentNodeToRoot or the CurrentNode setter has to be called first.
 */
using System;

namespace ParseTrees
{
	/// <summary>
	/// Values are grouped in ranges: logic connectives below 100; operators, literal types and leaf
	/// kinds from 100; parse command and clause nodes from 1000; and create and import nodes from
	/// 2000.
	/// </summary>
	public enum TreeNodeTypes 
	{
		// expression node for LogicTree
		EXPRESSION = 0,

		// Logic tree node types
		OR = 10,
		AND = 20,

		// Operator node types
		OP_EQUAL = 100,
		OP_LESS_OR_EQUAL = 101,
		OP_GREATER_OR_EQUAL = 102,
		OP_LESS = 103,
		OP_GREATER = 104,
		OP_INEQUAL = 105,
		TYPE_INTEGER = 106,
		TYPE_CHAR = 107,
		OP_PLUS = 108,
		OP_MINUS = 109,
		OP_DIVIDE = 110,
		OP_MULTIPLY = 111,
		OP_POSITIVE = 112,
		OP_NEGATIVE = 113,
		OP_NOT = 114,
		OP_LIKE = 115,

		DB_COLUMN = 117,
		DB_TABLE = 118,
		COLUMNS_VALUES = 119,
		NULL = 120,
		NOT_NULL = 121,

		// parse tree node types
		ROOT = 1000,
		SELECT_COMMAND = 1001,
		INSERT_COMMAND = 1002,
		UPDATE_COMMAND = 1003,
		DELETE_COMMAND = 1004,
		QUERIES_LIST = 1005,
		QUERY = 1006,
		COLUMNS_LIST = 1007,
		COLUMN = 1008,
		TABLES_LIST = 1009,
		TABLE = 1010,
		JOINS_LIST = 1011,
		JOIN = 1012,
		WHERE = 1013,
		ALL_COLUMNS = 1014,
		ROWSET = 1015,
		DATABASE = 1016,
		DATAFILE = 1017,

		CREATE_COMMAND = 2000,
		QUERY_IMPORT = 2001,

		FULL_TABLE_SCAN = 1100,
	}
	public enum ParseTreeNodeTypes 
	{
		// parse tree node types

		ROOT = 0, 
		SELECT_COMMAND = 1,               
		INSERT_COMMAND = 2,      
		UPDATE_COMMAND = 3,      
		DELETE_COMMAND = 4,      
		QUERIES_LIST = 5,
		QUERY = 6,
		RESULT_COLUMNS_LIST = 7,
		COLUMN = 8,
		TABLES_LIST = 9,               
		TABLE = 10,
		JOINS_LIST = 11,
		JOIN = 12,
		WHERE = 13,
		ALL_COLUMNS = 14,

		FULL_TABLE_SCAN = 100,
	}
	public class ParseTree : Tree
	{		
		public const int QUERY_LIST = 1000;
		public const int QUERY = 900;

		public const int SELECT = 800;
		public const int SELECT_RESULT_COLUMN = 790;
		public const int SELECT_WHERE = 780;
		public const int SELECT_SRCTABLES_LIST = 770;
		public const int SELECT_SRCTABLE = 760;

		public const int INSERT = 400;
		public const int INSERT_TABLE = 390;
		public const int INSERT_COLUMNS_VALUES = 380;
		public const int INSERT_VALUE = 370;
		public const int INSERT_COLUMN = 360;
		public const int INSERT_ROWSET = 350;

		public const int UPDATE = 300;
		public const int UPDATE_TABLE = 290;
		public const int UPDATE_WHERE = 280;
		public const int UPDATE_COLUMN_VALUE = 270;
		public const int UPDATE_COLUMN = 260;
		public const int UPDATE_VALUE = 260;

		public const int DELETE = 200;
		public const int DELETE_TABLE = 190;
		public const int DELETE_WHERE = 180;

		public const int CREATE = 100;
		public const int CREATE_DATABASE = 95;
		public const int CREATE_DATABASE_DATAFILE = 94;
		public const int CREATE_TABLE = 90;
		public const int CREATE_COLUMN = 80;
		public const int CREATE_COLUMN_INT = 80;
		public const int CREATE_COLUMN_CHAR = 80;
		public const int CREATE_COLUMN_LENGTH = 80;
		public const int CREATE_COLUMN_NOT_NULL = 80;
		public const int CREATE_COLUMN_NULL = 80;

		/// <summary>
		/// This cursor is used by every building and navigation method, and it starts null.
		/// </summary>
		private ParseTreeNode m_CurrentNode;

		public ParseTree()
		{
		}

		/// <summary>
		/// Overwrites any left child already there and leaves the cursor on n, so the next
		/// SetLeftChild call attaches below n rather than beside it.
		/// </summary>
		public void SetLeftChild(ParseTreeNode n) 
		{
			n.Parent = m_CurrentNode;
			m_CurrentNode.LeftChild = n;
			m_CurrentNode = n;
		}
		public void SetRightChild(ParseTreeNode n) 
		{
			n.Parent = m_CurrentNode;
			m_CurrentNode.RightChild = n;
			m_CurrentNode = n;
		}

		public void SetLeftChild(TreeNodeTypes type, int weight, object value) 
		{
			ParseTreeNode n = new ParseTreeNode(type, weight, value);
			n.Parent = m_CurrentNode;
			m_CurrentNode.LeftChild = n;
			m_CurrentNode = n;
		}
		public void SetRightChild(TreeNodeTypes type, int weight, object value) 
		{
			ParseTreeNode n = new ParseTreeNode(type, weight, value);
			n.Parent = m_CurrentNode;
			m_CurrentNode.RightChild = n;
			m_CurrentNode = n;
		}
		/// <summary>
		/// The search starts at the cursor's parent, so the cursor node itself never matches, and
		/// if no ancestor has the type the cursor is left where it was.
		/// </summary>
		public bool AscendToNodeType(TreeNodeTypes node_type) 
		{
			// search in tree for first node whose type is the one specified,
			// return true if found, false if not found
			//

			TreeNode n = CurrentNode;

			while(n.Parent != null) 
			{
				n = n.Parent;
				if(n.Type == node_type) 
				{
					CurrentNode = (ParseTreeNode)n;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// At the root this call does nothing, and the Descend methods likewise stay put when the
		/// child is missing.
		/// </summary>
		public void Ascend() 
		{
			if(CurrentNode.Parent != null) 
			{
				CurrentNode = (ParseTreeNode)CurrentNode.Parent;
			}
		}
		public void DescendLeftBranch() 
		{
			if(CurrentNode.LeftChild != null) 
			{
				CurrentNode = (ParseTreeNode)CurrentNode.LeftChild;
			}
		}
		public void DescendRightBranch() 
		{
			if(CurrentNode.RightChild != null) 
			{
				CurrentNode = (ParseTreeNode)CurrentNode.RightChild;
			}
		}
		/// <summary>
		/// The cursor is assigned even when the depth-first search finds nothing, so a false result
		/// leaves CurrentNode null and it has to be reset before building again.
		/// </summary>
		public bool SetCurrentToSubNodeType(TreeNode root, TreeNodeTypes node_type) 
		{
			CurrentNode = (ParseTreeNode)FindSubTreeNodeType(root, node_type);
			if(CurrentNode != null) 
			{
				return true;
			}
			return false;
		}
		public bool SetCurrentNodeToRoot() 
		{
			if(m_Root != null) 
			{
				CurrentNode = (ParseTreeNode)m_Root;
				return true;
			}
			return false;
		}
		public ParseTreeNode CurrentNode 
		{
			get 
			{
				return m_CurrentNode;
			}
			set 
			{
				m_CurrentNode = value;
			}
		}
	}
	public class ParseTreeNode : TreeNode 
	{
		public ParseTreeNode(TreeNodeTypes node_type, int weight, object value)
		{
			m_Type = node_type; m_Weight = weight; m_Value = value;
		}
	}
}
