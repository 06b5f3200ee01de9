/*
 * Lists the database providers a connection can target, numbered from zero.
 */
namespace DralaLin.Data.Config
{
	public enum ConnectionType
	{
		SQL = 0,
		MySQL = 1,
		Access = 2,
		Oracle = 3,
		OleDb = 4,
		ODBC = 5
	}
}
