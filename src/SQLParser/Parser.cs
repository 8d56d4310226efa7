/*
 * Turns a queue of scanner tokens into a ParseTree for one SQL command by recursive descent. Parse
 * starts a tree, _program adds a query node, and _command picks the SELECT, INSERT, UPDATE, DELETE
 * or CREATE path from the first token. Every path pulls tokens from the same TokenQueueWrapper
 * with Peek and GetToken and adds nodes through InsertInParseTree, each tagged with a node type
 * and a weight constant. WHERE conditions are parsed by a chain of precedence levels into a
 * separate LogicTree, which becomes the value of the WHERE node. An unexpected token ends parsing
 * with an SQLParserException.
 */
using System;

using ParseTrees;

namespace SQLParser
{
	public partial class Parser
	{

		/// <summary>
		/// Keyword byte sequences used by _compareToken. A symbol token matches one only when its
		/// length and every byte are equal, so the scanner's byte form of a symbol must agree
		/// exactly with these arrays.
		/// </summary>
		byte[] KEYWORD_SELECT  = new byte[] {83,69,76,69,67,84};
		byte[] KEYWORD_INSERT  = new byte[] {73,78,83,69,82,84};
		byte[] KEYWORD_UPDATE  = new byte[] {85,80,68,65,84,69};
		byte[] KEYWORD_DELETE  = new byte[] {68,69,76,69,84,69};
		byte[] KEYWORD_FROM    = new byte[] {70,82,79,77};
		byte[] KEYWORD_WHERE   = new byte[] {87,72,69,82,69};
		byte[] KEYWORD_OR      = new byte[] {79,82};
		byte[] KEYWORD_AND     = new byte[] {65,78,68};
		byte[] KEYWORD_NOT     = new byte[] {78,79,84};
		byte[] KEYWORD_INTO    = new byte[] {73,78,84,79};
		byte[] KEYWORD_DEFAULT = new byte[] {68,69,70,65,85,76,84};
		byte[] KEYWORD_VALUES  = new byte[] {86,65,76,85,69,83};
		byte[] KEYWORD_SET     = new byte[] {83,69,84};
		byte[] KEYWORD_CREATE  = new byte[] {67,82,69,65,84,69};
		byte[] KEYWORD_TABLE   = new byte[] {84,65,66,76,69};
		byte[] KEYWORD_COLUMN  = new byte[] {67,79,76,85,77,78};
		byte[] KEYWORD_DATABASE= new byte[] {68,65,84,65,66,65,83,69};
		byte[] KEYWORD_INT     = new byte[] {73,78,84};
		byte[] KEYWORD_CHAR    = new byte[] {67,72,65,82};
		byte[] KEYWORD_NULL    = new byte[] {78,85,76,76};

		/// <summary>
		/// Initializes a new instance of the <see cref="Parser"/> class.
		/// </summary>
		public Parser()
		{

		}

		private void Remark(string text)
		{
		}

		/// <summary>
		/// True when the token is the keyword (symbols come upper-cased from the scanner).
		/// </summary>
		private bool _compareToken(ScannerToken token, byte[] keyword)
		{
			// A non-symbol token or a length mismatch fails at once. This also keeps the byte loop
			// below from indexing past the end of token.Bytes.
			if (token.Type != ScannerTokens.SYMBOL || token.Bytes.Length != keyword.Length)
				return false;

			for (int i = 0; i < keyword.Length; i++)
				if (token.Bytes[i] != keyword[i])
					return false;

			return true;
		}

		/// <summary>
		/// Insert the specified data into the passed parse tree at its "current" insertion point.
		/// </summary>
		/// <param name="p_tree">The parse tree to use.</param>
		/// <param name="type">The type of data to insert.</param>
		/// <param name="weight">The non-unique weighting value of the entry.</param>
		/// <param name="value">The data to be inserted.</param>
		public void InsertInParseTree(ParseTree p_tree, TreeNodeTypes type, int weight, object value) 
		{
			// Wraps the data in a node and hands it to the tree. Where the node lands relative to
			// earlier nodes is decided by ParseTree.Insert from the type and weight.
			ParseTreeNode node = new ParseTreeNode(type, weight, value);
			p_tree.Insert(node);
		}

		/// <summary>
		/// Parses the passed Tokens and returns an SQL Parse Tree.
		/// </summary>
		/// <param name="tokens">A token queue wrapper containing tokens.</param>
		public ParseTree Parse(TokenQueueWrapper tokens)
		{
			// A fresh tree is made for each call. The methods below keep their working state in
			// the token queue and the trees passed along, not in fields.
			ParseTree p_tree = new ParseTree();
			return _program(tokens, p_tree);
		}

		private ParseTree _program(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The query node goes in first, so every command node added later follows the same
			// root entry.
			InsertInParseTree(p_tree, TreeNodeTypes.QUERY, ParseTree.QUERY, null);
			return _command(tokens, p_tree);
		}

		private ParseTree _command(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The first token is consumed here, so each command method starts at the token right
			// after the command keyword.
			ScannerToken token = tokens.GetToken();

			// "Select" style queries
			if (_compareToken(token, KEYWORD_SELECT))
			{
				InsertInParseTree(p_tree, TreeNodeTypes.SELECT_COMMAND, ParseTree.SELECT, null);
				return _select(tokens, p_tree);
			}

			if (_compareToken(token, KEYWORD_INSERT))
			{
				InsertInParseTree(p_tree, TreeNodeTypes.INSERT_COMMAND, ParseTree.INSERT, null);
				return _insert(tokens, p_tree);
			}

			if (_compareToken(token, KEYWORD_UPDATE))
			{
				InsertInParseTree(p_tree, TreeNodeTypes.UPDATE_COMMAND, ParseTree.UPDATE, null);
				return _update(tokens, p_tree);
			}

			if (_compareToken(token, KEYWORD_DELETE))
			{
				InsertInParseTree(p_tree, TreeNodeTypes.DELETE_COMMAND, ParseTree.DELETE, null);
				return _delete(tokens, p_tree);
			}

			if (_compareToken(token, KEYWORD_CREATE))
			{
				InsertInParseTree(p_tree, TreeNodeTypes.CREATE_COMMAND, ParseTree.CREATE, null);
				return _create(tokens, p_tree);
			}

			// Reached when the first token is none of the five command keywords, including when it
			// is not a symbol at all.
			throw new SQLParserException("Command '" + token + "' does not exist.", 0);
		}

		// ***************************************************************************************
		// Top level parsing

		private ParseTree _select(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			Remark("select");

			// Order matters: the column list must be consumed before FROM, and only then can the
			// remaining input be checked for a WHERE clause.
			p_tree = _selectColumns(tokens, p_tree);
			p_tree = _selectFrom(tokens, p_tree);
			// Any token left after the table list is taken as the start of a WHERE clause, and
			// _selectWhere rejects it if it is not WHERE.
			if (tokens.NextTokenType() != ScannerTokens.NULLTOKEN) 
				p_tree = _selectWhere(tokens, p_tree); 		
			
			return p_tree;
		}

		// ***************************************************************************************
		// SELECT ... FROM ... [WHERE ...]

		private ParseTree _selectColumns(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			ScannerToken token = tokens.GetToken();

			// Asterisk (all)
			if (token.Type == ScannerTokens.MULTIPLY_SIGN)
			{
				Remark("all columns");
				InsertInParseTree(p_tree, TreeNodeTypes.ALL_COLUMNS, ParseTree.SELECT_RESULT_COLUMN, null);
			}
			else if (token.Type == ScannerTokens.SYMBOL)
			{	
				// Comma-separated list: each pass records one column, then peeks. A following
				// comma is consumed and the loop repeats, and the top of the loop replaces the
				// comma with the next token. For "a, b FROM t" this records a and b and stops with
				// FROM still queued.
				do
				{
					if (token.Type == ScannerTokens.COMMA)
						token = tokens.GetToken();

					// Catches a comma followed by something other than a name, as in "a, 5".
					if (token.Type != ScannerTokens.SYMBOL)
						throw new SQLParserException("Result columns list missing or malformed.", 0);

					Remark("column");
					// Column names keep the token's raw bytes as a DBChar value.
					InsertInParseTree(p_tree, TreeNodeTypes.COLUMN, ParseTree.SELECT_RESULT_COLUMN, new DataUnits.DBChar(token.Bytes)); 

					// Peeking rather than reading leaves the token after the last column, normally
					// FROM, in the queue for the next step.
					if (tokens.NextTokenType() != ScannerTokens.COMMA)
						break;

					token = tokens.GetToken();
				}
				while (token.Type == ScannerTokens.COMMA);
			}
			else 
			{
				// ERROR	
				throw new SQLParserException("Result columns list missing or malformed.", 0);
			}

			return p_tree;
		}

		private ParseTree _selectFrom(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			ScannerToken token = tokens.GetToken();

			if (_compareToken(token, KEYWORD_FROM)) 
			{
				Remark("from clause");
				// FROM is mandatory for SELECT. The TABLES_LIST marker is inserted before the
				// table nodes that _objectList adds.
				InsertInParseTree(p_tree, TreeNodeTypes.TABLES_LIST, ParseTree.SELECT_SRCTABLES_LIST, null);
				p_tree = _objectList(tokens, p_tree);
			}
			else
				throw new SQLParserException("FROM clause of SELECT query not found.", 0);	

			return p_tree;
		}

		private ParseTree _objectList(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			ScannerToken token = tokens.GetToken();

			if (token.Type == ScannerTokens.SYMBOL)
			{
				// This is the same comma loop as the column list. "t1, t2 WHERE x = 1" adds t1 and
				// t2 as table nodes and stops with WHERE still queued.
				do
				{
					if (token.Type == ScannerTokens.COMMA)
						token = tokens.GetToken();
																				
					if (token.Type == ScannerTokens.SYMBOL)
					{
						Remark("object (table)");
						InsertInParseTree(p_tree, TreeNodeTypes.TABLE, ParseTree.SELECT_SRCTABLE, new DataUnits.DBChar(token.Bytes));
					}
					else 					
						throw new SQLParserException("Malformed object/table list.", 0);
						
					if (tokens.NextTokenType() != ScannerTokens.COMMA)
						break;

					token = tokens.GetToken();
				}
				while (token.Type == ScannerTokens.COMMA);
			}
			else
				throw new SQLParserException("Object/table list missing or malformed.", 0);

			return p_tree;

		}

			/// <summary>
			/// Parses the WHERE clause.
			/// </summary>
			/// <param name="tokens">Tokens.</param>
			/// <param name="p_tree">Parse Tree.</param>
		private ParseTree _selectWhere(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			ScannerToken token = tokens.GetToken();

			if (_compareToken(token, KEYWORD_WHERE)) 
			{
				Remark("where clause");

				// Rejects a WHERE that ends the input before the expression parser starts reading
				// operands.
				if (tokens.Count == 0)
					throw new SQLParserException("No expression(s) found after WHERE clause.", 0);	

				// The whole condition is parsed into its own LogicTree. That tree becomes the
				// value of the single WHERE node instead of separate parse-tree nodes.
				InsertInParseTree(p_tree, TreeNodeTypes.WHERE, ParseTree.SELECT_WHERE, _selectExpressionList(tokens));
			}
			else
				throw new SQLParserException("WHERE clause expected.", 0);	

			return p_tree;
		}
		
			/// <summary>
			/// Parses and creates a logic tree for the WHERE expression.
			/// </summary>
			/// <param name="tokens">Tokens.</param>
			/// <returns>The validated logic tree.</returns>
		private LogicTree _selectExpressionList(TokenQueueWrapper tokens)
		{
			Remark("Expression List");
			// Each call starts a new LogicTree, including the call for each parenthesized
			// subexpression.
			LogicTree l_tree = new LogicTree();
			return _selectORExpression(tokens, l_tree);
		}

			/// <summary>
			/// Used to reduce the equation to OR seperated monom's.
			/// </summary>
			/// <param name="tokens">Token queue object.</param>
			/// <param name="l_tree">The logic tree to use.</param>
			/// <returns>A Logic Tree.</returns>
		private LogicTree _selectORExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			// Precedence runs from loosest to tightest: OR, AND, relational, add/subtract,
			// multiply/divide, unary sign, NOT, then primitives. Each level parses an operand at
			// the next tighter level. Then, for each of its own operators, it inserts an operator
			// node and parses another operand. So nodes enter the LogicTree in source order, with
			// a weight naming their level.
			l_tree = _selectANDExpression(tokens, l_tree);

			// The first Peek happens only when tokens remain. OR is recognised only as a symbol
			// token whose bytes match the keyword.
			if (tokens.Count > 0)
				while (tokens.Peek().Type == ScannerTokens.SYMBOL && 
						 _compareToken(tokens.Peek(), KEYWORD_OR) )
				{
					tokens.GetToken();
					Remark("OR");
					l_tree.Insert(TreeNodeTypes.OR, LogicTree.OR, null);
					l_tree = _selectANDExpression(tokens, l_tree);
				}
			return l_tree;
		}
	
			/// <summary>
			/// Used to reduce the equation to AND seperated terms.
			/// </summary>
			/// <param name="tokens">Token queue object.</param>
			/// <param name="l_tree">The logic tree to use.</param>
		private LogicTree _selectANDExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			// AND binds tighter than OR. In "a = 1 OR b = 2 AND c = 3" the OR level sees a = 1,
			// then parses "b = 2 AND c = 3" as one operand here.
			l_tree = _selectRelationalExpression(tokens, l_tree);

			if (tokens.Count > 0)
				while (tokens.Peek().Type == ScannerTokens.SYMBOL && 
						 _compareToken(tokens.Peek(), KEYWORD_AND) )
				{
					tokens.GetToken();
					Remark("AND");
					l_tree.Insert(TreeNodeTypes.AND, LogicTree.AND, null);
					l_tree = _selectRelationalExpression(tokens, l_tree);
				}
			return l_tree;
		}

			/// <summary>
			/// Parser that reduces the expression to relational expressions.
			/// </summary>
			/// <param name="tokens">Token Queue Object.</param>
			/// <param name="l_tree">Logic Tree.</param>
		private LogicTree _selectRelationalExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			l_tree = _selectAddExpression(tokens, l_tree);

			// Relational operators can span two tokens, so the loop checks only the first sign and
			// leaves combining to _reduceRelationExpressions. For "x >= 3" it consumes > and =,
			// inserts OP_GREATER_OR_EQUAL, then parses 3 as the right operand.
			if (tokens.Count > 0)
				while (		tokens.Peek().Type == ScannerTokens.EQUAL_SIGN
						|| tokens.Peek().Type == ScannerTokens.GREATER_SIGN
						|| tokens.Peek().Type == ScannerTokens.LESS_SIGN
						|| tokens.Peek().Type == ScannerTokens.EXCLAMATION_SIGN
					  )
				{
					ParseTokens relation = _reduceRelationExpressions(tokens);

					Remark("Relational Expression");
					switch (relation)
					{
						case ParseTokens.EQUAL :
							l_tree.Insert(TreeNodeTypes.OP_EQUAL, LogicTree.RELATIONAL, null);
							break;
						case ParseTokens.NOT_EQUAL :
							l_tree.Insert(TreeNodeTypes.OP_INEQUAL, LogicTree.RELATIONAL, null);
							break;
						case ParseTokens.GREATER_THAN_OR_EQUAL :
							l_tree.Insert(TreeNodeTypes.OP_GREATER_OR_EQUAL, LogicTree.RELATIONAL, null);
							break;
						case ParseTokens.LESS_THAN_OR_EQUAL :
							l_tree.Insert(TreeNodeTypes.OP_LESS_OR_EQUAL, LogicTree.RELATIONAL, null);
							break;
						case ParseTokens.GREATER_THAN :
							l_tree.Insert(TreeNodeTypes.OP_GREATER, LogicTree.RELATIONAL, null);
							break;
						case ParseTokens.LESS_THAN :
							l_tree.Insert(TreeNodeTypes.OP_LESS, LogicTree.RELATIONAL, null);
							break;
					}

					// Add the next expression term
					l_tree = _selectAddExpression(tokens, l_tree);
				}

			return l_tree;
		}

			/// <summary>
			/// Parser that reduces the expression to add/subtraction terms.
			/// </summary>
			/// <param name="tokens">Token Queue Object.</param>
			/// <param name="l_tree">Logic Tree.</param>
		private LogicTree _selectAddExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			l_tree = _selectMultiplyExpression(tokens, l_tree);

			// A plus or minus here is binary, because an operand has just been parsed. A sign at
			// the start of an operand is taken by _selectSignExpression instead. In "a - -1" the
			// first minus is handled here and the second becomes a unary minus for 1.
			if (tokens.Count > 0)
				while (	   (tokens.Peek().Type == ScannerTokens.PLUS_SIGN
						|| tokens.Peek().Type == ScannerTokens.MINUS_SIGN)
						&& tokens.Count > 0 )
				{
					ScannerToken token = tokens.GetToken();

					Remark("AddExpr");
					switch (token.Type)
					{
						case ScannerTokens.PLUS_SIGN :
							l_tree.Insert(TreeNodeTypes.OP_PLUS, LogicTree.ADDSUB, null);
							break;
						case ScannerTokens.MINUS_SIGN :
							l_tree.Insert(TreeNodeTypes.OP_MINUS, LogicTree.ADDSUB, null);
							break;
					}				

					l_tree = _selectMultiplyExpression(tokens, l_tree);
				}
			return l_tree;
		}

			/// <summary>
			/// Parser that reduces the expression to multiply/divide terms.
			/// </summary>
			/// <param name="tokens">Token Queue Object.</param>
			/// <param name="l_tree">Logic Tree.</param>
		private LogicTree _selectMultiplyExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			l_tree = _selectSignExpression(tokens, l_tree);

			// Multiply and divide bind tighter than add. In "1 + 2 * 3" this loop handles 2 * 3
			// inside the right operand of the plus.
			if (tokens.Count > 0)
				while (		((tokens.Peek().Type == ScannerTokens.DIVIDE_SIGN)
						 || (tokens.Peek().Type == ScannerTokens.MULTIPLY_SIGN))
						 && tokens.Count > 0
						)
				{
					ScannerToken token = tokens.GetToken();

					Remark("MultiplyExpr");
					switch (token.Type)
					{
						case ScannerTokens.DIVIDE_SIGN :
							l_tree.Insert(TreeNodeTypes.OP_DIVIDE, LogicTree.MULTDIV, null);
							break;
						case ScannerTokens.MULTIPLY_SIGN :
							l_tree.Insert(TreeNodeTypes.OP_MULTIPLY, LogicTree.MULTDIV, null);
							break;
					}				

					l_tree = _selectSignExpression(tokens, l_tree);
				}

			return l_tree;
		}

		private LogicTree _selectSignExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			// Only peeks, so a token that is not a sign stays queued for the primitive parser. At
			// most one sign is taken per operand: in "--a" the second minus reaches
			// _selectPrimitiveElement and fails as a malformed expression.
			ScannerToken token = tokens.Peek();

			switch (token.Type)
			{
				case ScannerTokens.PLUS_SIGN :
				{
					Remark("unary plus");
					tokens.GetToken();
					l_tree.Insert(TreeNodeTypes.OP_POSITIVE, LogicTree.UNARY, null);
					break;
				}

				case ScannerTokens.MINUS_SIGN :
				{
					Remark("unary minus");
					tokens.GetToken();
					l_tree.Insert(TreeNodeTypes.OP_NEGATIVE, LogicTree.UNARY, null);
					break;
				}
			}

			return _selectNOTExpression(tokens, l_tree);
		}

		private LogicTree _selectNOTExpression(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			// NOT is handled after the primitive. In "a NOT NOT b" this inserts a, two OP_NOT
			// nodes, then b. A NOT at the end of the input leaves just the NOT nodes.
			l_tree = _selectPrimitiveElement(tokens,l_tree);

			if (_compareToken(tokens.Peek(), KEYWORD_NOT))
			{
				tokens.GetToken();
				Remark("NOT expression");
				l_tree.Insert(TreeNodeTypes.OP_NOT, LogicTree.NOT, null);

				while (_compareToken(tokens.Peek(), KEYWORD_NOT))
				{
					tokens.GetToken();
					Remark("NOT expression");
					l_tree.Insert(TreeNodeTypes.OP_NOT, LogicTree.NOT, null);
				}
			
				if (tokens.Count > 0)
					l_tree = _selectPrimitiveElement(tokens,l_tree);
			}

			return l_tree;
		}

		private LogicTree _selectPrimitiveElement(TokenQueueWrapper tokens, LogicTree l_tree)
		{
			// Consumes one token and turns it into a leaf. Integers are converted from their ASCII
			// bytes into a DBInt, strings and column names keep their bytes in a DBChar, and a
			// left parenthesis opens a nested condition.
			ScannerToken token = tokens.GetToken();

			switch (token.Type)
			{
				case ScannerTokens.INT :
				{
					Remark("integer");
					l_tree.Insert( TreeNodeTypes.TYPE_INTEGER , LogicTree.PRIMITIVE, new DataUnits.DBInt(DataConverter.AsciiToInt(token.Bytes)));
					break;
				}

				case ScannerTokens.STRING :
				{
					Remark("string");
					l_tree.Insert( TreeNodeTypes.TYPE_CHAR, LogicTree.PRIMITIVE, new DataUnits.DBChar(token.Bytes));
					break;
				}

				case ScannerTokens.LEFT_PAREN :
				{
					Remark("subexpression begin");
					// The nested condition is parsed in full into its own LogicTree and stored as
					// the node value. So "(a = 1 OR b = 2) AND c = 3" keeps the OR grouped as a
					// single operand. The closing parenthesis must come directly after the nested
					// condition.
					l_tree.Insert(TreeNodeTypes.EXPRESSION, LogicTree.PRIMITIVE, _selectExpressionList(tokens));

					token = tokens.GetToken();
					if (token.Type != ScannerTokens.RIGHT_PAREN)
						throw new SQLParserException("Unterminated sub expression.", 0);
			
					Remark("subexpression end");
					break;
				}

				case ScannerTokens.SYMBOL :
				{
					Remark("symbol");
					l_tree.Insert(TreeNodeTypes.DB_COLUMN, LogicTree.PRIMITIVE, new DataUnits.DBChar(token.Bytes));
					break;
				}

				default :
					throw new SQLParserException("Malformed expression.", 0);
			}

			return l_tree;			
		}

			/// <summary>
			/// Parser that reduces the next couple of tokens into relational tokens.
			/// </summary>
			/// <param name="tokens">Token Queue Object.</param>
		private ParseTokens _reduceRelationExpressions(TokenQueueWrapper tokens)
		{
			// The first sign is consumed and the second only peeked, so the second is consumed
			// just when it completes a two-token operator. "=>" and ">=" give greater-or-equal,
			// "=<" and "<=" give less-or-equal, and "<>" and "!=" give not-equal. A lone "!"
			// throws.
			ScannerToken equalSign = tokens.GetToken();
			ScannerToken nextToken = tokens.Peek();

			switch (equalSign.Type)
			{
				case ScannerTokens.EQUAL_SIGN :
				{
					switch (nextToken.Type)
					{
						case ScannerTokens.GREATER_SIGN : 
						{
							tokens.GetToken();
							return ParseTokens.GREATER_THAN_OR_EQUAL;					
						}

						case ScannerTokens.LESS_SIGN :
						{
							tokens.GetToken();
							return ParseTokens.LESS_THAN_OR_EQUAL;					
						}
					}

					return ParseTokens.EQUAL;					
				}

				case ScannerTokens.GREATER_SIGN :
				{
					if (nextToken.Type == ScannerTokens.EQUAL_SIGN)
					{
						tokens.GetToken();
						return ParseTokens.GREATER_THAN_OR_EQUAL;					
					}

					return ParseTokens.GREATER_THAN;					
				}

				case ScannerTokens.LESS_SIGN :
				{
					switch (nextToken.Type)
					{
						case ScannerTokens.EQUAL_SIGN :
						{
							tokens.GetToken();
							return ParseTokens.LESS_THAN_OR_EQUAL;
						}

						case ScannerTokens.GREATER_SIGN :
						{
							tokens.GetToken();
							return ParseTokens.NOT_EQUAL;
						}
					}

					return ParseTokens.LESS_THAN;
				}

				case ScannerTokens.EXCLAMATION_SIGN :
				{
					if (nextToken.Type == ScannerTokens.EQUAL_SIGN)
					{
						tokens.GetToken();
						return ParseTokens.NOT_EQUAL;
					}
					
					throw new SQLParserException("Undefined use of !", 0);
				}

			}

			return ParseTokens.NULL_TOKEN;
		}

		// ***************************************************************************************
		// INSERT INTO ...

		private ParseTree _insert(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			Remark("insert");

			// INTO is optional, so "INSERT INTO t ..." and "INSERT t ..." take the same path.
			if (_compareToken(tokens.Peek(), KEYWORD_INTO))
			{
				tokens.GetToken(); // Clear off this token, since it has already been checked.
				Remark("INTO");
			}

			return _insertObject(tokens, p_tree);
		}

		private ParseTree _insertObject(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The table name must come right after INSERT or INTO. Its node goes in before any
			// column or value nodes.
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				ScannerToken table = tokens.GetToken();
				InsertInParseTree(p_tree, TreeNodeTypes.TABLE, ParseTree.INSERT_TABLE, new DataUnits.DBChar(table.Bytes));
				Remark("Object (Table)");

				p_tree = _insertColumnList(tokens, p_tree);
			}
			else
			{
				throw new SQLParserException("INSERT object/table not specified or not recognized.", 0);
			}
				
			return p_tree;
		}

		private ParseTree _insertColumnList(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The column list is optional. Without a left parenthesis, parsing moves straight on
			// to the values.
			if (tokens.Peek().Type == ScannerTokens.LEFT_PAREN)
			{
				// Throw away left paren.
				tokens.GetToken();

				// Set the first column
				ScannerToken token = tokens.GetToken();
				if (token.Type == ScannerTokens.SYMBOL)
				{
					// This is the same comma loop as the SELECT column list. "(a, b)" adds columns
					// a and b, then the closing parenthesis is read and checked.
					do
					{
						if (token.Type == ScannerTokens.COMMA)
							token = tokens.GetToken();

						InsertInParseTree(p_tree, TreeNodeTypes.COLUMN, ParseTree.INSERT_COLUMN, new DataUnits.DBChar(token.Bytes));
						Remark("column");

						if (tokens.NextTokenType() != ScannerTokens.COMMA)
							break;

						token = tokens.GetToken();
					}
					while (token.Type == ScannerTokens.COMMA);

					token = tokens.GetToken();
					if (token.Type != ScannerTokens.RIGHT_PAREN)
						throw new SQLParserException("Malformed column list.", 0);
				}
				else
					throw new SQLParserException("Result columns list empty, missing, or malformed.", 0);
			}

			return _insertValueListDefault(tokens, p_tree);
		}

		private ParseTree _insertValueListDefault(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// "DEFAULT VALUES" adds a COLUMNS_VALUES node with no value nodes after it. DEFAULT
			// without VALUES throws.
			if (_compareToken(tokens.Peek(), KEYWORD_DEFAULT))
			{
				tokens.GetToken();
				Remark("DEFAULT");

				if (_compareToken(tokens.Peek(), KEYWORD_VALUES))
				{
					tokens.GetToken(); // Clear off this token, since it has already been checked.
					InsertInParseTree(p_tree, TreeNodeTypes.COLUMNS_VALUES, ParseTree.INSERT_COLUMNS_VALUES, null);
					Remark("VALUES");
				}
				else
					throw new SQLParserException("Expected VALUES", 0);
			}
			else
				p_tree = _insertValueList(tokens, p_tree);

			
			return p_tree;
		}

		private ParseTree _insertValueList(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (_compareToken(tokens.Peek(), KEYWORD_VALUES))
			{
				Remark("VALUES");
				// The COLUMNS_VALUES marker goes in before the individual values, so they follow
				// it in the tree.
				InsertInParseTree(p_tree, TreeNodeTypes.COLUMNS_VALUES, ParseTree.INSERT_COLUMNS_VALUES, null);
				tokens.GetToken(); // Clear off this token, since it has already been checked.

				if (tokens.Peek().Type == ScannerTokens.LEFT_PAREN)
				{
					tokens.GetToken();
					ScannerToken token = tokens.GetToken();

					// The first value must be an integer or string literal, and later ones are
					// checked inside the loop. "(1, 'x')" yields one TYPE_INTEGER and one
					// TYPE_CHAR value node.
					if ((token.Type == ScannerTokens.INT) || (token.Type == ScannerTokens.STRING))
					{
						do
						{
							if (token.Type == ScannerTokens.COMMA)
								token = tokens.GetToken();

							if (token.Type == ScannerTokens.STRING)
							{
								InsertInParseTree(p_tree, TreeNodeTypes.TYPE_CHAR, ParseTree.INSERT_VALUE, new DataUnits.DBChar(token.Bytes));
								Remark("string");
							}
							else if (token.Type == ScannerTokens.INT)
							{
								InsertInParseTree(p_tree, TreeNodeTypes.TYPE_INTEGER, ParseTree.INSERT_VALUE, new DataUnits.DBInt(DataConverter.AsciiToInt(token.Bytes)));
								Remark("integer");
							}
							else
							{
								throw new SQLParserException("Invalid data type in VALUES list.", 0);
							}

							// Peeking keeps the closing parenthesis queued for the check after the
							// loop.
							if (tokens.NextTokenType() != ScannerTokens.COMMA)
								break;

							token = tokens.GetToken();
						}
						while (token.Type == ScannerTokens.COMMA);

						token = tokens.GetToken();
						if (token.Type != ScannerTokens.RIGHT_PAREN)
							throw new SQLParserException("Malformed VALUES list.", 0);
					}
					else
						throw new SQLParserException("Result columns list empty, missing, or malformed.", 0);
				}
				else
					throw new SQLParserException("Expected VALUES", 0);

			}

			return p_tree;
		}

		// ***************************************************************************************
		// UPDATE [table] SET [column] = [newvalue], ... WHERE [expression]

		private ParseTree _update(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			Remark("update");
			return _updateObject(tokens, p_tree);
		}

		private ParseTree _updateObject(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The required shape is a table name, then SET, then assignments. The table node goes
			// in before the assignment nodes.
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				ScannerToken table = tokens.GetToken();
				Remark("Object (Table)");
				
				InsertInParseTree(p_tree, TreeNodeTypes.TABLE, ParseTree.UPDATE_TABLE, new DataUnits.DBChar(table.Bytes));
				
				if (_compareToken(tokens.Peek(), KEYWORD_SET))
				{
					tokens.GetToken(); // Clear off this token, since it has already been checked.
					p_tree = _updateColumnValues(tokens, p_tree);
				}
				else
					throw new SQLParserException("Expected SET", 0);

				return p_tree;
			}
			else
				throw new SQLParserException("UPDATE object/table not specified or not recognized.", 0);
		}

		private ParseTree _updateColumnValues(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// One COLUMNS_VALUES marker comes before all assignment pairs. Each pair is stored as
			// a COLUMN node followed by a value node.
			InsertInParseTree(p_tree, TreeNodeTypes.COLUMNS_VALUES, ParseTree.UPDATE_COLUMN_VALUE, null);
			// Reads "column = literal" pairs until WHERE or the end of input, skipping one leading
			// comma per pair. "a = 1, b = 'x' WHERE ..." yields a, 1, b, 'x' and stops with WHERE
			// still queued.
			while (_compareToken(tokens.Peek(), KEYWORD_WHERE) == false && tokens.Count > 0)
			{
				ScannerToken column = tokens.GetToken();

				if (column.Type == ScannerTokens.COMMA)
					column = tokens.GetToken();

				if (column.Type == ScannerTokens.SYMBOL)
				{
					Remark("column");
					InsertInParseTree(p_tree, TreeNodeTypes.COLUMN, ParseTree.UPDATE_COLUMN, new DataUnits.DBChar(column.Bytes));

					column = tokens.GetToken();
				}
				else
					throw new SQLParserException("Unrecognized symbol '" + column + "'.", 0);

				if (column.Type == ScannerTokens.EQUAL_SIGN)
				{
					Remark("equals");
					column = tokens.GetToken();
				}
				else
					throw new SQLParserException("Expected =", 0);

				// Only integer and string literals are accepted as new values, not expressions or
				// other columns.
				if ((column.Type == ScannerTokens.INT) || (column.Type == ScannerTokens.STRING))
				{

					if (column.Type == ScannerTokens.INT)
					{
						Remark("integer");
						InsertInParseTree(p_tree, TreeNodeTypes.TYPE_INTEGER, ParseTree.UPDATE_VALUE, new DataUnits.DBInt(DataConverter.AsciiToInt(column.Bytes)));
					}

					if (column.Type == ScannerTokens.STRING)
					{
						Remark("string");
						InsertInParseTree(p_tree, TreeNodeTypes.TYPE_CHAR, ParseTree.UPDATE_VALUE, new DataUnits.DBChar(column.Bytes));
					}
				}
				else
					throw new SQLParserException("Invalid data type.", 0);
			}

			// The loop stops with tokens left only when the next one is WHERE, so _updateWhere can
			// drop it without checking.
			if (tokens.Count > 0)
				p_tree = _updateWhere(tokens, p_tree);

			return p_tree;
		}

		private ParseTree _updateWhere(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			tokens.GetToken(); // clear off the WHERE token which we have already checked.
			// The condition uses the same expression chain as SELECT and is stored in one WHERE
			// node under the UPDATE_WHERE weight.
			InsertInParseTree(p_tree, TreeNodeTypes.WHERE, ParseTree.UPDATE_WHERE, _selectExpressionList(tokens));
			return p_tree;
		}

		// ***************************************************************************************
		// DELETE FROM ... WHERE ...

		private ParseTree _delete(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			Remark("delete");

			return _deleteFrom(tokens, p_tree);
		}

		private ParseTree _deleteFrom(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (_compareToken(tokens.Peek(), KEYWORD_FROM))
			{
				// FROM is optional here, as INTO is for INSERT.
				tokens.GetToken(); // Clear off this token, since it has already been checked.
				Remark("FROM");
			}

			return  _deleteObject(tokens, p_tree);
		}

		private ParseTree _deleteObject(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				ScannerToken table = tokens.GetToken();
				Remark("Object (Table)");
				
				InsertInParseTree(p_tree, TreeNodeTypes.TABLE, ParseTree.DELETE_TABLE, new DataUnits.DBChar(table.Bytes));

				// Anything after the table name must start with WHERE. With no tokens left, the
				// DELETE gets no condition node.
				if (tokens.Count > 0)
					p_tree = _deleteWhere(tokens, p_tree);
			}
			else
				throw new SQLParserException("DELETE object/table not specified or not recognized.", 0);
				
			return p_tree;
		}

		private ParseTree _deleteWhere(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// This method checks the keyword it consumes, because nothing before it has peeked at
			// that token.
			if (!_compareToken(tokens.GetToken(), KEYWORD_WHERE)) // clear off the WHERE token.
				throw new SQLParserException("WHERE clause expected.", 0);
			InsertInParseTree(p_tree, TreeNodeTypes.WHERE, ParseTree.DELETE_WHERE, _selectExpressionList(tokens));
			return p_tree;
		}


		// ***************************************************************************************
		// CREATE [object] [properties]

		private ParseTree _create(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The token after CREATE selects the object kind, and only TABLE and DATABASE are
			// handled here.
			ScannerToken token = tokens.GetToken();
			
			if (_compareToken(token, KEYWORD_TABLE))
			{
				Remark("create table");
				return _createTable(tokens, p_tree);
			}

			if (_compareToken(token, KEYWORD_DATABASE))
			{
				Remark("create database");
				return _createDatabase(tokens, p_tree);				
			}


			throw new SQLParserException("Expected TABLE, COLUMN or DATABASE", 0);
		}

		// CREATE TABLE [name] (column1 [type1], column2 [type2], ..)
		private ParseTree _createTable(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// Expected input looks like "CREATE TABLE t (id INT NOT NULL, name CHAR(20) NULL)".
			// The table node goes in before all column nodes.
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				Remark("create table -adding token");
				ScannerToken token = tokens.GetToken();
				InsertInParseTree(p_tree, TreeNodeTypes.TABLE, ParseTree.CREATE_TABLE, new DataUnits.DBChar(token.Bytes));

				return _createTableColumns(tokens, p_tree);
			}
			else
				throw new SQLParserException("Table name expected.", 0);
		}

		private ParseTree _createTableColumns(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (tokens.Peek().Type == ScannerTokens.LEFT_PAREN)
			{
				tokens.GetToken();
				
				// Column definitions are parsed through a chain that recurses back to the name
				// step after each comma. On return, the closing parenthesis should be next.
				p_tree = _createTableColumnsName(tokens, p_tree);

				if (tokens.Peek().Type == ScannerTokens.RIGHT_PAREN)
				{
					tokens.GetToken();
					return p_tree;
				}
				else
					throw new SQLParserException("Parenthesis expected.", 0);
			}
			else
				throw new SQLParserException("Parenthesis expected.", 0);
		}

		/// <summary>
		/// Each column definition adds nodes in a fixed order: the COLUMN name, the type, an
		/// optional length, then NULL or NOT NULL. _createTableColumnsNull calls back here after
		/// each comma.
		/// </summary>
		private ParseTree _createTableColumnsName(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				Remark("column name");
				ScannerToken token = tokens.GetToken();
				InsertInParseTree(p_tree, TreeNodeTypes.COLUMN, ParseTree.CREATE_COLUMN, new DataUnits.DBChar(token.Bytes));
				return _createTableColumnsType(tokens, p_tree);
			}
			else
				throw new SQLParserException("Column name expected.", 0);
		}

		private ParseTree _createTableColumnsType(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				ScannerToken token = tokens.GetToken();

				// Type nodes store the keyword's own bytes as their value. The column type itself
				// is carried by the node type and weight.
				if (_compareToken(token, KEYWORD_INT))
				{
					Remark("column type int");
					InsertInParseTree(p_tree, TreeNodeTypes.TYPE_INTEGER, ParseTree.CREATE_COLUMN_INT, new DataUnits.DBChar(token.Bytes));
					
				}
				else if (_compareToken(token, KEYWORD_CHAR))
				{
					Remark("column type char");
					InsertInParseTree(p_tree, TreeNodeTypes.TYPE_CHAR, ParseTree.CREATE_COLUMN_CHAR, new DataUnits.DBChar(token.Bytes));
				}
				else
					throw new SQLParserException("Expected data type.", 0);

				// A length in parentheses is optional for either type, so both "CHAR(20)" and
				// "INT" pass.
				if (tokens.Peek().Type == ScannerTokens.LEFT_PAREN)
				{
					tokens.GetToken();
					p_tree = _createTableColumnsLength(tokens, p_tree);
				}

				return _createTableColumnsNull(tokens, p_tree);
			}
			else 
				throw new SQLParserException("Column name expected.", 0);
		}

		private ParseTree _createTableColumnsLength(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			if (tokens.Peek().Type == ScannerTokens.INT)
			{
				Remark("column length");
				ScannerToken token = tokens.GetToken();
				// The length is converted from an INT token's ASCII bytes, so "CHAR(20)" gives a
				// CREATE_COLUMN_LENGTH node of 20.
				InsertInParseTree(p_tree, TreeNodeTypes.TYPE_INTEGER, ParseTree.CREATE_COLUMN_LENGTH, new DataUnits.DBInt(DataConverter.AsciiToInt(token.Bytes)));
				if (tokens.Peek().Type == ScannerTokens.RIGHT_PAREN)
				{
					tokens.GetToken();
					return p_tree;
				}
				else
					throw new SQLParserException("Expected right parenthesis.", 0);
			}
			else
				throw new SQLParserException("Expected integer for column length.", 0);
		}

		private ParseTree _createTableColumnsNull(TokenQueueWrapper tokens, ParseTree p_tree)
		{

			// Nullability is required for each column. "NOT NULL" and "NULL" each add one node,
			// and anything else throws.
			if (_compareToken(tokens.Peek(), KEYWORD_NOT))
			{
				tokens.GetToken();
				Remark("NOT");
				if (_compareToken(tokens.Peek(), KEYWORD_NULL))
				{
					tokens.GetToken();
					Remark("NULL");
					InsertInParseTree(p_tree, TreeNodeTypes.NOT_NULL, ParseTree.CREATE_COLUMN_NOT_NULL, null);
				}
				else
					throw new SQLParserException("Expected NULL", 0);	
			}
			else if (_compareToken(tokens.Peek(), KEYWORD_NULL))
			{
				tokens.GetToken();
				Remark("NULL");
				InsertInParseTree(p_tree, TreeNodeTypes.NULL, ParseTree.CREATE_COLUMN_NULL, null);
			}
			else
				throw new SQLParserException("Expected NULL or NOT NULL", 0);	
		
			// A comma means another column definition follows, so parsing recurses to the name
			// step. Otherwise control returns to _createTableColumns, which expects the closing
			// parenthesis.
			if (tokens.Peek().Type == ScannerTokens.COMMA)
			{
				tokens.GetToken();
				return _createTableColumnsName(tokens, p_tree);
			}
			else
				return p_tree;
		}

		// CREATE DATABASE [object name] [datafile]
		private ParseTree _createDatabase(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// Expected input is a database name symbol followed by a quoted file name. Each is
			// stored as a DBChar node, name first.
			if (tokens.Peek().Type == ScannerTokens.SYMBOL)
			{
				Remark("create database -adding token");
				ScannerToken token = tokens.GetToken();
				InsertInParseTree(p_tree, TreeNodeTypes.DATABASE, ParseTree.CREATE_DATABASE, new DataUnits.DBChar(token.Bytes));
				return _createDatabaseFile(tokens, p_tree);
			}
			else
				throw new SQLParserException("Database name expected.\r\n\r\n(Example: CREATE DATABASE MyDatabase 'mydb.db')", 0);
		}
		private ParseTree _createDatabaseFile(TokenQueueWrapper tokens, ParseTree p_tree)
		{
			// The datafile must be a string token, and nothing after it is read here.
			if (tokens.Peek().Type == ScannerTokens.STRING)
			{
				Remark("file name");
				ScannerToken token = tokens.GetToken();
				InsertInParseTree(p_tree, TreeNodeTypes.DATAFILE, ParseTree.CREATE_DATABASE_DATAFILE, new DataUnits.DBChar(token.Bytes));
				
				return p_tree;
			}
			else
				throw new SQLParserException("Datafile name expected.\r\n\r\n(Example: CREATE DATABASE MyDatabase 'mydb.db')", 0);
		}
	
	}
}
