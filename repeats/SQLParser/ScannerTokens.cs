/*
 * Numeric codes for the single characters a scanner can meet, then for wider token kinds and a
 * null token.
 */
namespace SQLParser
{

	public enum ScannerTokens
	{//operator
		LEFT_PAREN = 1,   // (
		RIGHT_PAREN = 2,  // )
		EQUAL_SIGN = 3,   // =
		GREATER_SIGN = 4,   // >
		LESS_SIGN = 5,   // <
		COMMA = 6,      // ,
		EXCLAMATION_SIGN = 7,      // !
		DOT = 8,      // .
		DOUBLE_QUOTE = 9,      // "
		PERCENT_SIGN = 10,      // %
		PLUS_SIGN = 11,      // +
		MINUS_SIGN = 12,      // -
		DIVIDE_SIGN = 13,      // /
		MULTIPLY_SIGN = 14,      // *
		SINGLE_QUOTE = 15,      // ' 

		/// <summary>
		/// Codes from 20 up name kinds of token rather than single characters, and 16 to 19 are
		/// left unassigned.
		/// </summary>
		STRING = 20,
		INT = 21,
		SYMBOL = 30,
		NULLTOKEN = 100
	}
}
