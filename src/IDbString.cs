namespace DralaLin.Data
{
	/// <summary>
	/// IDbString defines the ToString method which returns a connection string to a database.
	/// </summary>
	public interface IDbString
	{
		string ToString();
	}
}
