/*
 * Runs SQL against SQL Server through a SqlConnection, reusing one command across calls and
 * applying Timeout as each command's timeout. Parameters added before an execute call travel with
 * it, while GetAdapter starts a new command and drops them. Clone and the timeout constructor
 * expect the connection string to be an MsSqlDbString.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace DralaLin.Data
{
	public class SqlConnectionManager : AbstractConnectionManager
	{
		#region Constructors...
		public SqlConnectionManager(string dbs)
		{
			// The parsed form is kept as ConnectionString, but the connection itself is built from
			// the raw text.
			ConnectionString = ConnectionStringUtility.ParseConnectionString(dbs);
			Connection = new SqlConnection(dbs);
		}

		public SqlConnectionManager(MsSqlDbString dbstring)
		{
			ConnectionString = dbstring;
			Connection = new SqlConnection(ConnectionString.ToString());
		}

		public SqlConnectionManager(MsSqlDbString dbstring, int timeout) : this(dbstring)
		{
			Timeout = timeout;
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
			// Timeout is set again on every call, so a change to it applies to the next execution.
			Command.CommandTimeout = Timeout;
			return Command.ExecuteNonQuery();
		}

		public override IDataReader ExecuteReader(string sql, CommandType type)
		{
			this.KillReader();
			this.CheckConnection();
			if (Command == null) Command = Connection.CreateCommand();
			if (Transaction != null) Command.Transaction = Transaction;
			Command.CommandText = sql;
			Command.CommandType = type;
			Command.CommandTimeout = Timeout;
			Reader = Command.ExecuteReader();
			return Reader;
		}

		protected override IDataAdapter GetAdapter(string sql, IDbConnection dbcon)
		{
			// Replacing the command discards earlier parameters, and later execute calls then run
			// on this adapter's command.
			this.ResetCommand();
			Command.CommandTimeout = Timeout;
			Command.CommandText = sql;
			// Set on every adapter so that a fill inside an open transaction runs as part of it.
			Command.Transaction = Transaction;
			return new SqlDataAdapter((SqlCommand)Command);
		}
		public override void AddParameter(string name, object val)
		{
			if (Command == null) Command = Connection.CreateCommand();
			if (val == null) val = System.DBNull.Value;
			Command.Parameters.Add(new SqlParameter(name,val));
		}


		public override void AddOutputParameter(string name, System.Data.SqlDbType type)
		{
			if (Command == null) Command = Connection.CreateCommand();
			SqlParameter  param = new SqlParameter(name,type);
			param.Direction = System.Data.ParameterDirection.ReturnValue;
			Command.Parameters.Add(param);
		}

		public override void ResetCommand()
		{
			Command = Connection.CreateCommand();
		}

		public override DataTable FillSchema(string table)
		{
			DataTable dt = new DataTable(table);
			string sqlSchema = "select * from "+table;
			SqlDataAdapter sda = this.GetAdapter(sqlSchema,Connection) as SqlDataAdapter;
			sda.FillSchema(dt,System.Data.SchemaType.Source);
			return dt;
		}

		public override object Clone()
		{
			// The cast requires ConnectionString to hold an MsSqlDbString; otherwise it throws.
			return new SqlConnectionManager((MsSqlDbString)ConnectionString, Timeout);
		}
		#endregion
	}
}
