using System;
using System.Collections;
using DataUnits;


namespace SQLParser
{
	public class TokenQueueWrapper
	{
		// internal data structure
		private Queue	m_TokenQueue;

		// constructor simply takes a token queue
		public TokenQueueWrapper (Queue token_queue)
		{
			m_TokenQueue = token_queue;
		}


		// get the next token to be parsed.
		public ScannerToken GetToken()
		{
			// check for null data
			if (m_TokenQueue.Count == 0)
			{
				// An empty queue yields a NULLTOKEN instead of throwing, so reading past the end
				// stays safe to loop on.
				return new ScannerToken() {Type = ScannerTokens.NULLTOKEN};
			}

			// The cast throws if the queue holds anything but a ScannerToken.
			return (ScannerToken)m_TokenQueue.Dequeue();
		}

		// Look at next token
		public ScannerToken Peek()
		{
			// check for null data
			if (m_TokenQueue.Count == 0)
			{
				return new ScannerToken() {Type = ScannerTokens.NULLTOKEN};
			}

			// Unlike GetToken, this leaves the token in the queue.
			return (ScannerToken)m_TokenQueue.Peek();
		}

		// gets the next token type
		public ScannerTokens NextTokenType()
		{
			if (m_TokenQueue.Count == 0)
			{
				return ScannerTokens.NULLTOKEN;
			}

			return ((ScannerToken)m_TokenQueue.Peek()).Type;
		}


		public int Count
		{
			get{return m_TokenQueue.Count;}
		}
	}
}
