namespace DralaLin.Data
{
	/// <summary>
	/// IDataServices defines methods for returning IConnectionManager implementations.
	/// </summary>
	public interface IDataServices
	{
		IConnectionManager GetConnectionManager();
		IConnectionManager GetConnectionManager(IDbString dbs);
	}
}
