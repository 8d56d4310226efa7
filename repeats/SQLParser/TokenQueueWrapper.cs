/*
 * Reads scanner tokens from a queue and returns a NULLTOKEN marker when the queue is empty, where
 * Queue.Dequeue or Queue.Peek would throw.
 */
using System;

namespace SQLParser
{
	/// <summary>
	/// Summary description for TokenQueueWrapper.
	/// </summary>
	public class TokenQueueWrapper
	{
		private System.Collections.Queue				m_TokenQueue;

		public TokenQueueWrapper(System.Collections.Queue token_queue)
		{
			m_TokenQueue = token_queue;
		}


		public ScannerToken GetToken()
		{
			// A new marker token is built on each call, so callers can check Type instead of
			// checking Count first.
			if (m_TokenQueue.Count == 0)
			{
				ScannerToken t = new ScannerToken();
				t.Type = ScannerTokens.NULLTOKEN;
				return t;
			}

			return (ScannerToken)m_TokenQueue.Dequeue();
		}

		public ScannerToken Peek()
		{
			if (m_TokenQueue.Count == 0)
			{
				ScannerToken t = new ScannerToken();
				t.Type = ScannerTokens.NULLTOKEN;
				return t;
			}

			return (ScannerToken)m_TokenQueue.Peek();
		}

		public ScannerTokens NextTokenType()
		{
			if (m_TokenQueue.Count == 0)
			{
				return ScannerTokens.NULLTOKEN;
			}

			// Peek leaves the token in the queue, so the next GetToken returns this same token.
			return ((ScannerToken)m_TokenQueue.Peek()).Type;
		}


		public int Count
		{
			get
			{
				return m_TokenQueue.Count;
			}
		}
	}
}
