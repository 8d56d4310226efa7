/*
 * Evaluates a built expression tree against the current row of a RowSet by post-order traversal
 * with a shared stack. Each node first evaluates its left child, then its right child, then pops
 * its operands and pushes one result, so after the root runs the stack holds one value per row.
 * Leaves push column values or literals, comparison and logic nodes push bools, and arithmetic
 * nodes push DBInt values.
 */
using System;
using System.Collections;
using DataUnits;
using RowSetObjects;

namespace ParseTrees
{
	/// <summary>
	/// Summary description for LogicTreeNode.
	/// </summary>
	public class LogicTreeNode : TreeNode
	{		
		/// <summary>
		/// Weight decides where Tree.Insert places the node, and value holds a column name, a
		/// literal or a nested LogicTree depending on node_type.
		/// </summary>
		public LogicTreeNode(TreeNodeTypes node_type, int weight, object value)
		{
			m_Type = node_type; m_Weight = weight; m_Value = value;
		}

		/// <summary>
		/// Because the right operand is pushed last, it pops first into op1, so op2 is always the
		/// left operand: for X - 3 with X equal to 5, op1 is 3, op2 is 5 and 2 is pushed. Node
		/// types with no case here push nothing.
		/// </summary>
		internal override void Evaluate(Stack stack, RowSet rs)
		{
			if(LeftChild != null) 
			{
				LeftChild.Evaluate(stack,rs);
			}
			if(RightChild != null) 
			{
				RightChild.Evaluate(stack,rs);
			}
			DBDataType op1;
			DBDataType op2;
			bool b1;
			bool b2;

			switch(Type) 
			{
				case TreeNodeTypes.DB_COLUMN:
					// push it on.  not really evaluating anything, but this is in the way it had to be
					stack.Push(rs[(DBChar)Value]);
					break;
				case TreeNodeTypes.AND:
					b1 = (bool)stack.Pop();
					b2 = (bool)stack.Pop();
					stack.Push((b1 && b2) ? true : false);
					break;
				case TreeNodeTypes.OR:
					b1 = (bool)stack.Pop();
					b2 = (bool)stack.Pop();
					stack.Push((b1 || b2) ? true : false);
					break;
				case TreeNodeTypes.OP_NOT:
					b1 = (bool)stack.Pop();
					stack.Push(!b1);
					break;
				case TreeNodeTypes.OP_EQUAL:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpEqual(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_INEQUAL:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpNotEqual(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_GREATER_OR_EQUAL:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpGreaterEqual(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_LESS_OR_EQUAL:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpLessEqual(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_LESS:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpLess(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_GREATER:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push(((op2.OpGreater(op2,op1)) ? true : false));
					break;
				case TreeNodeTypes.OP_PLUS:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					// Both operands are cast to DBInt, so arithmetic nodes expect integer values
					// on the stack.
					stack.Push((DBInt)op2 + (DBInt)op1);
					break;
				case TreeNodeTypes.OP_MINUS:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push((DBInt)op2 - (DBInt)op1);
					break;
				case TreeNodeTypes.OP_MULTIPLY:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push((DBInt)op2 * (DBInt)op1);
					break;
				case TreeNodeTypes.OP_DIVIDE:
					op1 = (DBDataType)stack.Pop();
					op2 = (DBDataType)stack.Pop();
					stack.Push((DBInt)op2 / (DBInt)op1);
					break;
				case TreeNodeTypes.OP_POSITIVE:
					op1 = (DBDataType)stack.Pop();
					stack.Push((DBInt)op1);
					break;
				case TreeNodeTypes.OP_NEGATIVE:
					op1 = (DBDataType)stack.Pop();
					// Negation is computed as zero minus the operand, so 7 becomes -7.
					stack.Push((DBInt)0 - (DBInt)op1);
					break;
				case TreeNodeTypes.EXPRESSION:
					// a parenthesised sub-expression: its own logic tree leaves its value on the stack
					((LogicTree)Value).Root.Evaluate(stack,rs);
					break;
				case TreeNodeTypes.TYPE_INTEGER:
					stack.Push(Value);
					break;
				case TreeNodeTypes.TYPE_CHAR:
					stack.Push(Value);
					break;
			}
		}
	}
}
