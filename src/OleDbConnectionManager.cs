/*
 * Runs SQL over an OLE DB connection built from a connection string, keeping one command object
 * that is created on first use and reused by later calls until ResetCommand replaces it.
 * Parameters added before an execute call are sent with that call, and any open transaction is
 * attached to each command and adapter.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DralaLin.Data
{
	public class OleDbConnectionManager : AbstractConnectionManager
	{
		#region Constructors...
		public OleDbConnectionManager(string database)
		{
			// The Access string form is built from the given value; constructing the connection
			// does not open it.
			ConnectionString = new AccessDbString(database);
			Connection = new System.Data.OleDb.OleDbConnection(ConnectionString.ToString());
		}

		public OleDbConnectionManager(IDbString dbs)
		{
			ConnectionString = dbs;
			Connection = new System.Data.OleDb.OleDbConnection(ConnectionString.ToString());
		}

		#endregion

		#region IConnectionManager Members

		public override int ExecuteNonQuery(string sql, CommandType type)
		{
			this.KillReader();
			this.CheckConnection();

			if (Command == null) Command = Connection.CreateCommand();
			if (Transaction != null) Command.Transaction = Transaction;
			Command.CommandText = sql;
			Command.CommandType = type;
			return Command.ExecuteNonQuery();
		}

		protected override IDataAdapter GetAdapter(string sql, IDbConnection dbcon)
		{
			IDbDataAdapter adapter = new OleDbDataAdapter(sql, (OleDbConnection)dbcon);
			adapter.SelectCommand.Transaction = Transaction;
			return adapter;
		}

		public override void AddParameter(string name, object val)
		{
			if (Command == null) Command = Connection.CreateCommand();
			if (val == null) val = System.DBNull.Value;
			Command.Parameters.Add(new OleDbParameter(name,val));
		}


		public override void AddOutputParameter(string name, System.Data.SqlDbType type)
		{
			if (Command == null) Command = Connection.CreateCommand();
			OleDbParameter  param = new OleDbParameter(name,DBNull.Value);
			// A throwaway SqlParameter maps the SqlDbType to a DbType; for example SqlDbType.Int
			// gives DbType.Int32.
			param.DbType = new System.Data.SqlClient.SqlParameter(name,type).DbType;
			// The value is read back after execution from Command.Parameters under the same name.
			param.Direction = System.Data.ParameterDirection.ReturnValue;
			Command.Parameters.Add(param);
		}

		public override void ResetCommand()
		{
			Command = Connection.CreateCommand();
		}

		public override IDataReader ExecuteReader(string sql, CommandType type)
		{
			this.KillReader();
			this.CheckConnection();

			if (Command == null) Command = Connection.CreateCommand();
			if (Transaction != null) Command.Transaction = Transaction;
			Command.CommandText = sql;
			Command.CommandType = type;
			Reader = Command.ExecuteReader();
			return Reader;
		}

		public override DataTable FillSchema(string table)
		{
			DataTable dt = new DataTable(table);
			OleDbDataAdapter oda = this.GetAdapter("select * from " + table, Connection) as OleDbDataAdapter;
			// Only column metadata is loaded, no rows; the table name is concatenated as given, so
			// callers supply any quoting.
			oda.FillSchema(dt, SchemaType.Source);
			return dt;
		}

		public override object Clone()
		{
			// The clone shares only the connection string; it gets its own connection and none of
			// this instance's command, transaction or reader.
			return new OleDbConnectionManager(ConnectionString);
		}

		#endregion
	}
}
