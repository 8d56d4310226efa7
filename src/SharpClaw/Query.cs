/*
 * A Windows form for typing SQL and viewing results; it holds the current schema tree and the
 * DBRunner built on it. New Database and Load Database shut the current tree down and replace both
 * the tree and the runner, so every later query runs against the new file. Run times only the
 * query, then prints a header of column names followed by either every row or a row count. Closing
 * the form, by Quit or by disposal, shuts the tree down and exits the application.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Executor;
using ParseTrees;
using SQLParser;
using Schema;
using DataUnits;
using RowSetObjects;

namespace SharpClaw
{
	public class Query : System.Windows.Forms.Form
	{
		// GUI Objects
		private System.Windows.Forms.TextBox QueryResults;
		private System.Windows.Forms.TextBox EnterQuery;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button RunQuery;
		private SchemaTree m_st;
		private DBRunner m_runner;
		private System.Windows.Forms.Button Quit;
		private System.Windows.Forms.Button btnNew;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Button btnStress;
		private System.Windows.Forms.CheckBox chkDisplay;
		private System.Windows.Forms.Button btnParse;
		private string m_FilePath;
		private string m_FileName;
		private System.Windows.Forms.Button btnCreateTestTable;
		private System.ComponentModel.Container components = null;

		public Query(SchemaTree st, DBRunner runner)
		{
			
			// Required for Windows Form Designer support
			InitializeComponent();

			m_st = st;
			m_runner = runner;

			EnterQuery.Focus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// QuitApp shuts the schema tree down and calls Application.Exit before the base
			// disposal runs.
			this.QuitApp();

			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkDisplay = new System.Windows.Forms.CheckBox();
			this.btnStress = new System.Windows.Forms.Button();
			this.Quit = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnParse = new System.Windows.Forms.Button();
			this.btnLoad = new System.Windows.Forms.Button();
			this.RunQuery = new System.Windows.Forms.Button();
			this.QueryResults = new System.Windows.Forms.TextBox();
			this.btnNew = new System.Windows.Forms.Button();
			this.EnterQuery = new System.Windows.Forms.TextBox();
			this.btnCreateTestTable = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// chkDisplay
			// 
			this.chkDisplay.Checked = true;
			this.chkDisplay.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDisplay.Location = new System.Drawing.Point(216, 136);
			this.chkDisplay.Name = "chkDisplay";
			this.chkDisplay.Size = new System.Drawing.Size(112, 16);
			this.chkDisplay.TabIndex = 8;
			this.chkDisplay.Text = "DisplayResults";
			// 
			// btnStress
			// 
			this.btnStress.Location = new System.Drawing.Point(608, 8);
			this.btnStress.Name = "btnStress";
			this.btnStress.Size = new System.Drawing.Size(128, 32);
			this.btnStress.TabIndex = 7;
			this.btnStress.Text = "Insert 500 Rows In TestTable";
			this.btnStress.Click += new System.EventHandler(this.btnStress_Click);
			// 
			// Quit
			// 
			this.Quit.Location = new System.Drawing.Point(216, 8);
			this.Quit.Name = "Quit";
			this.Quit.Size = new System.Drawing.Size(64, 32);
			this.Quit.TabIndex = 4;
			this.Quit.Text = "Quit";
			this.Quit.Click += new System.EventHandler(this.Quit_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Query:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnParse
			// 
			this.btnParse.Location = new System.Drawing.Point(56, 128);
			this.btnParse.Name = "btnParse";
			this.btnParse.Size = new System.Drawing.Size(64, 24);
			this.btnParse.TabIndex = 9;
			this.btnParse.Text = "Parse";
			this.btnParse.Click += new System.EventHandler(this.btnParse_Click);
			// 
			// btnLoad
			// 
			this.btnLoad.Location = new System.Drawing.Point(136, 8);
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.Size = new System.Drawing.Size(64, 32);
			this.btnLoad.TabIndex = 6;
			this.btnLoad.Text = "Load Database";
			this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
			// 
			// RunQuery
			// 
			this.RunQuery.Location = new System.Drawing.Point(136, 128);
			this.RunQuery.Name = "RunQuery";
			this.RunQuery.Size = new System.Drawing.Size(64, 24);
			this.RunQuery.TabIndex = 3;
			this.RunQuery.Text = "Run";
			this.RunQuery.Click += new System.EventHandler(this.RunQuery_Click);
			// 
			// QueryResults
			// 
			this.QueryResults.Location = new System.Drawing.Point(8, 160);
			this.QueryResults.Multiline = true;
			this.QueryResults.Name = "QueryResults";
			this.QueryResults.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.QueryResults.Size = new System.Drawing.Size(728, 328);
			this.QueryResults.TabIndex = 0;
			this.QueryResults.TabStop = false;
			this.QueryResults.Text = "";
			// 
			// btnNew
			// 
			this.btnNew.Location = new System.Drawing.Point(56, 8);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(64, 32);
			this.btnNew.TabIndex = 5;
			this.btnNew.Text = "New Database";
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// EnterQuery
			// 
			this.EnterQuery.Location = new System.Drawing.Point(56, 56);
			this.EnterQuery.Multiline = true;
			this.EnterQuery.Name = "EnterQuery";
			this.EnterQuery.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.EnterQuery.Size = new System.Drawing.Size(680, 64);
			this.EnterQuery.TabIndex = 1;
			this.EnterQuery.Text = "";
			// 
			// btnCreateTestTable
			// 
			this.btnCreateTestTable.Location = new System.Drawing.Point(472, 8);
			this.btnCreateTestTable.Name = "btnCreateTestTable";
			this.btnCreateTestTable.Size = new System.Drawing.Size(128, 32);
			this.btnCreateTestTable.TabIndex = 7;
			this.btnCreateTestTable.Text = "Create TestTable";
			this.btnCreateTestTable.Click += new System.EventHandler(this.btnCreateTestTable_Click);
			// 
			// Query
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(744, 493);
			this.Controls.Add(this.btnCreateTestTable);
			this.Controls.Add(this.btnParse);
			this.Controls.Add(this.chkDisplay);
			this.Controls.Add(this.btnStress);
			this.Controls.Add(this.btnLoad);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.Quit);
			this.Controls.Add(this.RunQuery);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.EnterQuery);
			this.Controls.Add(this.QueryResults);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Query";
			this.Text = "Query";
			this.Load += new System.EventHandler(this.Query_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void RunQuery_Click(object sender, System.EventArgs e)
		{
			try
			{
				DateTime begin;
				TimeSpan used;
				
				begin = DateTime.Now;
				// Only the ExecuteQuery call is timed; building the output text is not included in
				// the reported time.
				RowSet results = m_runner.ExecuteQuery(EnterQuery.Text);
				used = DateTime.Now - begin;

				// Any other message is printed in place of rows, together with the time.
				if (results.Message == "Command successful.")
				{
					results.CreateCursor();

					int numColumns = results.NumColumns;

					QueryResults.Text = "";

					// Dump the header row
					for (int i = 0; i < numColumns; i++)
					{
						QueryResults.Text += results.GetColumnName(i).ToString();
						QueryResults.Text += "\t\t";
					}

					QueryResults.Text += "\r\n";
					QueryResults.Text += "-------------------------------------------------------------------------------------------------------------------------";
					QueryResults.Text += "\r\n";

					if (chkDisplay.Checked)
					{
						// Each row is appended to the text box and Update repaints it, so long
						// results appear row by row while the loop is still running.
						while (!results.End)
						{
							for (int i = 0; i < numColumns; i++)
							{
								QueryResults.Text += results[i];
								QueryResults.Text += "\t\t";
							}

							QueryResults.Text += "\r\n";

							results.MoveNext();

							QueryResults.Update();
						}

					}
					else
					{
						// Iterate to the end to get total rows retrieved
						int numRows = 0;
						// The cursor is still walked to the end, so a count alone costs a full
						// read even though no rows are printed.
						while (!results.End)
						{
							numRows++;
							results.MoveNext();
						}

						QueryResults.Text += "\r\n" + numRows + " rows retrieved.\r\n";

					}

					QueryResults.Text += "\r\nTotal Time: " + used;

				}
				else
				{
					QueryResults.Text = results.Message.ToString();
					QueryResults.Text += "\r\n\r\nTotal Time: " + used;
				}
			}
			catch (SQLParserException sqle)
			{			
				// Only parser, schema and row set exceptions are shown in the box; any other
				// exception leaves this handler.
				QueryResults.Text = "";
				QueryResults.Text += sqle.Message;
			}
			catch (SchemaException se)
			{			
				QueryResults.Text = "";
				QueryResults.Text += se.Message;
			}
			catch (RowSetException rse)
			{			
				QueryResults.Text = "";
				QueryResults.Text += rse.Message;
			}
		}

		private void QuitApp()
		{
			this.m_st.ShutDown();
			Application.Exit();
		}

		private void Quit_Click(object sender, System.EventArgs e)
		{
			QuitApp();
		}

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			// The old tree is shut down first, which closes its data file, and then a new file is
			// created from a fresh bootstrap tree.
			m_st.ShutDown();
			m_st = CoreObjects.CreateNewDataFile(CoreObjects.BuildBootstrapSchema(StartUp.FilePath, StartUp.FileName));
			m_runner = new DBRunner(m_st);
		}

		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			m_st.ShutDown();
			// LoadDataFile builds its own bootstrap tree, so the shut-down tree passed here is not
			// read.
			m_st = CoreObjects.LoadDataFile(m_st);
			m_runner = new DBRunner(m_st);
		}

		private void btnStress_Click(object sender, System.EventArgs e)
		{
			string stmt = "insert into TestTable(id, name) values(0, 'Stress Test - Stress Test - Stress Test')";

			// Runs the same insert 500 times and ignores each result. TestTable must already
			// exist, and Create TestTable only fills the query box, so Run has to be pressed
			// first.
			for (int i = 0; i < 500; i++)
			{
				m_runner.ExecuteQuery(stmt);
			}
		}

		private void btnParse_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Parses and binds without executing, so schema errors are reported as well as
				// syntax errors, yet no data is read or changed.
				m_runner.ScanAndParse(EnterQuery.Text);
				QueryResults.Text = "";
				QueryResults.Text += "Query was parsed successfully.";
			}
			catch (SQLParserException sqle)
			{			
				QueryResults.Text = "";
				QueryResults.Text += sqle.Message;
			}
			catch (SchemaException se)
			{			
				QueryResults.Text = "";
				QueryResults.Text += se.Message;
			}
		}

		private void Query_Load(object sender, System.EventArgs e)
		{
		
		}

		private void btnCreateTestTable_Click(object sender, System.EventArgs e)
		{
			EnterQuery.Text = "create table TestTable (id int null, name char(40) null )";
		}

		
	}
}
