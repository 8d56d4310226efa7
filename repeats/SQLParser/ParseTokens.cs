/*
 * Numeric codes for comparison operators, plus a separate null token code.
 */
namespace SQLParser
{
	public enum ParseTokens
	{
		GREATER_THAN_OR_EQUAL = 1,// >=
		GREATER_THAN = 2,//>
		LESS_THAN_OR_EQUAL = 3, //<=
		LESS_THAN = 4, //<
		EQUAL = 5, //=
		NOT_EQUAL = 6, // <> 
		NULL_TOKEN = 100
	}
}
