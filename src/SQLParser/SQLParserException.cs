using System;

namespace SQLParser
{

	/// <summary>
	/// This is the root exception for all SQL errors.  
	/// </summary>
	public class SQLParserException : ApplicationException
	{
		private int	m_Location;

		public SQLParserException( string message, int location ) : base(message)
		{
			this.m_Location = location;
		}

		public int Location
		{
			get{return this.m_Location;}
		}

		public override string Message
		{
			// Every message read through Message carries the "Parse Error: " prefix; base.Message
			// keeps the raw text.
			get { return "Parse Error: " + base.Message; }
		}
	}

}
