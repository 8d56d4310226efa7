/*
 * Builds a bootstrap schema tree for a fixed file path and name, then runs the query form on it;
 * no data file is opened until New Database or Load Database is pressed.
 */
using System;
using System.Windows.Forms;
using Executor;
using ParseTrees;
using Schema;
using SQLParser;
using TreeTransformer;
using DataUnits;
using RowSetObjects;

namespace SharpClaw
{
	public class StartUp
	{
		public static string FilePath
		{
			get
			{
				return "C:\\SharpClaw\\";
			}
		}

		public static string FileName
		{
			get
			{
				return "Main.db";
			}			
		}
		[STAThread]
		public static void Main()
		{
			SchemaTree st = CoreObjects.BuildBootstrapSchema(FilePath,FileName);

			DBRunner runner = new DBRunner(st);

            Application.Run(new Query(st, runner));
		}
	}
}
