using System.Collections;
using RowSetObjects;

namespace ParseTrees
{
	/// <summary>
	/// Specialization of Tree for representing logical ops
	/// </summary>
	public class LogicTree : Tree
	{
		// binary tree node defines
		public const int EXPRESSION = 100;

		/// <summary>
		/// The values fall in the usual precedence order, with OR largest and primitives smallest.
		/// </summary>
		public const int OR = 90;
		public const int AND = 80;

		public const int RELATIONAL = 70;	// relational operators

		public const int ADDSUB = 60;
		public const int MULTDIV = 50;
		public const int UNARY = 40;

		public const int NOT = 30;

		// primitive - number, column name, etc.
		public const int PRIMITIVE = 20;

		public LogicTree()
		{
			// nothing to do now
		}		
		/// <summary>
		/// The tree must leave one bool per row on the stack. It is popped for each row, so the
		/// shared stack does not grow. Matching rows keep their INTERNAL_ID key.
		/// </summary>
		public RowSet EvaluateRowSet(RowSet rs) 
		{
			// for each row found top node in tree
			//

			Stack stack = new Stack();
			RowSet ret = rs.CreateEmptyCopy();

			int num_columns = rs.NumColumns;

			rs.CreateCursor();

			while(!rs.End) 
			{
				// evaluate tree:
				m_Root.Evaluate(stack,rs);

				// now see if top val on stack is true (row is in return set) or false - call it a day
				if(((bool)stack.Pop()) == true) 
				{
					ret.InsertRow(rs.GetRowBytes(), (DataUnits.DBInt)rs["INTERNAL_ID"]);
				}
				rs.MoveNext();
			}
			return ret;
		}
	}
}
