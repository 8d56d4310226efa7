using System;

namespace ParseTrees
{
	/// <summary>
	/// Abstract base class for nodes in a tree
	/// </summary>
	public abstract class TreeNode
	{       
		/// <summary>
		/// The order a node is stored in the tree - greater weights are closer to the root node
		/// </summary>
		protected int m_Weight;

		/// <summary>
		/// The Value of a node - overloaded to allow any type of value - db object values,
		/// lookup table indicies, etc.
		/// </summary>
		protected object m_Value;
		protected TreeNodeTypes m_Type;

		// tree structure stuff:
		protected TreeNode m_Left, m_Right, m_Parent;

		// Methods and properties

		public int Weight 
		{
			get 
			{
				return m_Weight;
			}
		}
		public object Value 
		{
			get
			{
				return m_Value;
			}
		}

		/// <summary>
		/// Setting a child does not set its Parent; callers must link both ways, as Tree._insert
		/// does.
		/// </summary>
		public TreeNode LeftChild 
		{
			get 
			{
				return m_Left;
			}
			set 
			{
				m_Left = value;
			}
		}
		public TreeNode RightChild 
		{
			get 
			{
				return m_Right;
			}
			set 
			{
				m_Right = value;
			}
		}
		public TreeNodeTypes Type 
		{
			get
			{
				return m_Type;
			}
			set 
			{
				m_Type = value;
			}
		}
		public TreeNode Parent 
		{
			get
			{
				return m_Parent;
			}
			set 
			{
				m_Parent = value;
			}
		}
		public bool SubTreeNodeTypeExists(TreeNodeTypes node_type) 
		{
			// returns true if specified node_type exists otherwise false
			//

			if(FindSubTreeNodeType(node_type)==null) 
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Preorder search: this node, then the whole left subtree before the right, so a left-side
		/// match wins. Returns null when no node in the subtree has the type.
		/// </summary>
		internal TreeNode FindSubTreeNodeType(TreeNodeTypes node_type) 
		{
			// depth-first
			//

			if(Type == node_type) 
			{
				return this;
			}
			TreeNode ret;
			if(m_Left != null) 
			{
				ret = m_Left.FindSubTreeNodeType(node_type);
				if(ret!=null) 
				{
					return ret;
				}
			}
			if(m_Right != null) 
			{
				ret = m_Right.FindSubTreeNodeType(node_type);
				if(ret!=null) 
				{
					return ret;
				}
			}
			return null;
		}
		
		/// <summary>
		/// The base node leaves both the stack and the row set untouched.
		/// </summary>
		internal virtual void Evaluate(System.Collections.Stack stack, RowSetObjects.RowSet rs) 
		{
			
		}
	}
}
