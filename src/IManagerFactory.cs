namespace DralaLin.Data
{
	/// <summary>
	/// IManagerFactory defines a method which returns an IConnectionManager based on a given connection string.
	/// </summary>
	public interface IManagerFactory
	{
		IConnectionManager GetManager(IDbString dbstring);
	}
}
