using System.Data;

namespace DralaLin.Data.Script
{
	/// <summary>
	/// IDbTypeConverter defines a method GetDbType which returns the provider specific database column type based on the given column.
	/// </summary>
	public interface IDbTypeConverter
	{
		string GetDbType(DataColumn col);
	}
}
