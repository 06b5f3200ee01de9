/*
 * Declares the contract for connection managers: running SQL, reading rows, filling data sets and
 * table schemas, binding parameters and controlling transactions.
 */
using System;
using System.Data;

namespace DralaLin.Data
{
	/// <summary>
	/// IConnectionManager defines an interface for managing database connections.
	/// </summary>
	public interface IConnectionManager : IDisposable
	{
		int ExecuteNonQuery(string sql);
		int ExecuteNonQuery(string sql, CommandType type);
		IDataReader ExecuteReader(string sql);
		IDataReader ExecuteReader(string sql, CommandType type);
		void BeginTransaction();
		void Commit();
		void Rollback();
		DataSet Fill(string sql);
		void AddParameter(string name, object val);
		void AddOutputParameter(string name, System.Data.SqlDbType type);
		/// <summary>
		/// In the shown implementations, added parameters stay on the reused command until this
		/// replaces it with a fresh one.
		/// </summary>
		void ResetCommand();
		DataTable FillSchema(string table); 
		object Clone();
	}
}
