/*
 * Builds a DataSet named Schema that holds one empty table per user base table, each carrying the
 * column definitions SQL Server reports for it.
 */
using System;
using System.Collections.Specialized;
using System.Data;

namespace DralaLin.Data
{
	/// <summary>
	/// SqlSchemaBuilder utilizes a conneciton manager to retrieve the schema to a provided database.
	/// </summary>
	public class SqlSchemaBuilder : ISchemaBuilder
	{
		private AbstractConnectionManager icm;
		public SqlSchemaBuilder(IConnectionManager icm)
		{
			// A manager that is not an AbstractConnectionManager leaves icm null, and BuildSchema
			// then throws.
			this.icm = icm as AbstractConnectionManager;
		}

		#region ISchemaBuilder Members
		public DataSet BuildSchema()
		{
			StringCollection  sc = GetTables();
			DataSet ds = new DataSet("Schema");
			foreach(string table in sc)
			{
				// Names are bracketed for the query and the brackets stripped afterwards, so
				// Orders is read as [Orders] and stored as Orders.
				DataTable dt = icm.FillSchema("["+table+"]");
				dt.TableName = dt.TableName.Replace("[","").Replace("]","");
				ds.Tables.Add(dt);
			}
			return ds;
		}
		#endregion
		private StringCollection GetTables()
		{
			IDataReader dr = icm.ExecuteReader("select table_name " + 
				"from information_schema.tables " +
				"where table_type = 'base table' " +
				"and table_name <> 'dtproperties' " +
				"and table_name <> 'sysdiagrams' " +
				"order by table_name");
			StringCollection sc = new StringCollection();
			while(dr.Read())
			{
				sc.Add(dr.GetString(0));
			}
			// The reader is closed before any FillSchema call uses the same connection.
			dr.Close();
			return sc;
		}
	}
}
