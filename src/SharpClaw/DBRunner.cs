/*
 * Turns SQL text into results against one schema tree. The scanner tokenises the text, the parser
 * builds a tree, the transformer binds it to DB_MAIN and the executor runs it. A runner stays tied
 * to the tree it was built with, so a new runner is needed whenever that tree is replaced.
 * ScanAndParse stops after binding.
 */
using SQLParser;
using Executor;
using ParseTrees;
using DataUnits;
using Schema;
using TreeTransformer;
using RowSetObjects;

namespace SharpClaw
{
	public class DBRunner
	{
		// Member variables
		private Executor.QueryExecutor m_Executor;
		private Parser m_Parser;
		private Schema.SchemaTree m_st;

		public DBRunner(Schema.SchemaTree st)
		{
			this.m_Parser = new Parser();
			this.m_Executor = new Executor.QueryExecutor();
			this.m_st = st;
		}

		internal RowSet ExecuteQuery(string query)
		{
			Scanner scanner = new Scanner(query);
			return _executeQuery(scanner);
		}

		internal RowSet ExecuteQuery(DBChar query)
		{
			Scanner scanner = new Scanner(query);
			return _executeQuery(scanner);
		}

		private RowSet _executeQuery(Scanner scanner)
		{
			// Interpret the query.
			ParseTree pTree = m_Parser.Parse(scanner.Scan());

			// Bind the AST.
			pTree = Transformer.Transform(pTree, m_st, m_st.GetDatabaseNode("DB_MAIN"));

			// Navigate the tree.
			return m_Executor.Execute(pTree, m_st, m_st.GetDatabaseNode("DB_MAIN"));
		}

		public void ScanAndParse(string query)
		{
			Scanner scanner = new Scanner(query);
			_scanAndParse(scanner);
		}

		private void _scanAndParse(Scanner scanner)
		{
			// Interpret the query.
			ParseTree pTree = m_Parser.Parse(scanner.Scan());

			// Bind the AST.
			pTree = Transformer.Transform(pTree, m_st, m_st.GetDatabaseNode("DB_MAIN"));

		}
	}
}
