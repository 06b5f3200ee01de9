namespace DralaLin.Data.Script
{
	/// <summary>
	/// IDbProcedureScriptor marks a scriptor that writes a database's stored procedures.
	/// </summary>
	public interface IDbProcedureScriptor : IDataScriptor
	{
	}
}
