/*
 * Exception for parse failures that stores an integer location with the message and adds a prefix
 * when the message is read.
 */
using System;

namespace SQLParser
{
	/// <summary>
	/// Summary description for SQLParserException.
	/// </summary>
	public class SQLParserException : System.ApplicationException
	{
		private int			m_Location;

		public SQLParserException(string message, int location):
			base(message)
		{
			m_Location = location;
		}


		public int Location 
		{
			get 
			{
				return m_Location;
			}
		}

		public override string Message 
		{
			get 
			{
				// The prefix is added on each read, so the stored base message stays unprefixed.
				return "Parse Error: " + base.Message;
			}
		}
	}
}
