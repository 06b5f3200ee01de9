using System.Data;

namespace DralaLin.Data
{
	/// <summary>
	/// ISchemaBuilder utilizes a conneciton manager to retrieve the schema to a provided database.
	/// </summary>
	public interface ISchemaBuilder
	{
		DataSet BuildSchema();
	}
}
