using System;
using System.Data;
using System.Data.OleDb;

namespace DralaLin.Data
{
	/// <summary>
	/// An implementation of an AbstractConnectionManager for
	/// MySQL databases.
	/// </summary>
	/// <remarks>
	/// Uses the OLE DB .NET data provider with a connection
	/// string that names MySQLProv as the provider.
	/// </remarks>
	public class MySqlConnectionManager : AbstractConnectionManager
	{
		/// <summary>
		/// Initializes a new instance of the MySqlConnectionManager class.
		/// </summary>
		/// <param name="database">
		/// The name of the database to connect to.
		/// </param>
		public MySqlConnectionManager(string database)
		{
			this.ConnectionString = new MySqlDbString(
				"localhost",
				database,
				"sa",
				"<password>"
				);
			
			this.Connection = new OleDbConnection(this.ConnectionString.ToString());
		}
		
		/// <summary>
		/// Initializes a new instance of the MySqlConnectionManager class.
		/// </summary>
		/// <param name="dbstring">
		/// A MySQL database connection string.
		/// </param>
		public MySqlConnectionManager(MySqlDbString dbstring)
		{
			this.ConnectionString = dbstring;
			this.Connection = new OleDbConnection(this.ConnectionString.ToString());
		}

		/// <summary>
		/// Initializes a new instance of the MySqlConnectionManager class.
		/// </summary>
		/// <param name="dbstring">
		/// A MySQL database connection string.
		/// </param>
		/// <param name="timeout">
		/// The timeout for this connection instance.
		/// </param>
		public MySqlConnectionManager(MySqlDbString dbstring, int timeout) : this(dbstring)
		{
			this.Timeout = timeout;
		}
		
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <param name="type">
		/// The type of command.
		/// </param>
		/// <returns>
		/// Number of rows affected.
		/// </returns>
		public override int ExecuteNonQuery(string sql, CommandType type)
		{
			this.KillReader();
			this.CheckConnection();
			
			if(this.Command == null)
			{
				this.Command = this.Connection.CreateCommand();
			}

			if(this.Transaction != null)
			{
				this.Command.Transaction = this.Transaction;
			}
			
			this.Command.CommandText = sql;
			this.Command.CommandType = type;
			// Timeout is zero unless the two-argument constructor set it. On a command, zero means
			// wait indefinitely.
			this.Command.CommandTimeout = this.Timeout;
			return this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <param name="type">
		/// The type of command.
		/// </param>
		/// <returns>
		/// An IDataReader implementation.
		/// </returns>
		public override IDataReader ExecuteReader(string sql, CommandType type)
		{
			this.KillReader();
			this.CheckConnection();
			
			if(this.Command == null)
			{
				this.Command = this.Connection.CreateCommand();
			}
			
			if(this.Transaction != null)
			{
				this.Command.Transaction = this.Transaction;
			}
			
			this.Command.CommandText = sql;
			this.Command.CommandType = type;
			this.Command.CommandTimeout = this.Timeout;
			this.Reader = this.Command.ExecuteReader();
			
			return this.Reader;
		}
		
		/// <summary>
		/// Retrieves an adapter for this implementation.
		/// </summary>
		/// <param name="sql">
		/// The SQL statement to use in the adapter.
		/// </param>
		/// <param name="dbcon">
		/// A database connection.
		/// </param>
		/// <returns>
		/// An IDataAdapter implementation.
		/// </returns>
		protected override IDataAdapter GetAdapter(string sql, IDbConnection dbcon)
		{
			// Replaces the shared command, which drops any parameters added earlier.
			this.ResetCommand();
			this.Command.CommandTimeout = this.Timeout;
			this.Command.CommandText = sql;
			this.Command.Transaction = this.Transaction;
			return new OleDbDataAdapter((OleDbCommand)this.Command);
		}
		
		/// <summary>
		/// Adds a parameter to the current database command.
		/// </summary>
		/// <param name="name">
		/// The name of the parameter.
		/// </param>
		/// <param name="val">
		/// The value of the parameter.
		/// </param>
		public override void AddParameter(string name, object val)
		{
			if(this.Command == null)
			{
				this.Command = this.Connection.CreateCommand();
			}
			
			if(val == null)
			{
				val = System.DBNull.Value;
			}
			
			this.Command.Parameters.Add(new OleDbParameter(name, val));
		}
		
		/// <summary>
		/// Adds an output parameter to the current database command.
		/// </summary>
		/// <param name="name">
		/// The name of the parameter.
		/// </param>
		/// <param name="type">
		/// The SqlDbType of the parameter.
		/// </param>
		public override void AddOutputParameter(string name, SqlDbType type)
		{
			if(this.Command == null)
			{
				this.Command = this.Connection.CreateCommand();
			}
			
			OleDbParameter op = new OleDbParameter(name, DBNull.Value);
			op.DbType = new System.Data.SqlClient.SqlParameter(name, type).DbType;
			// Marked as ReturnValue, not Output, so it receives the procedure's return code.
			op.Direction = ParameterDirection.ReturnValue;
			this.Command.Parameters.Add(op);
		}
		
		/// <summary>
		/// Resets the current database command.
		/// </summary>
		public override void ResetCommand()
		{
			this.Command = this.Connection.CreateCommand();
		}
		
		/// <summary>
		/// Retrieves a data schema.
		/// </summary>
		/// <param name="table">
		/// The name of the table to fetch the schema for.
		/// </param>
		/// <returns>
		/// A data schema (not filled with data).
		/// </returns>
		public override DataTable FillSchema(string table)
		{
			DataTable dt = new DataTable(table);
			// The table name is concatenated into the SQL without quoting.
			string sql = "select * from " + table;
			OleDbDataAdapter oda = this.GetAdapter(sql, this.Connection) as OleDbDataAdapter;
			oda.FillSchema(dt, SchemaType.Source);
			
			return dt;
		}
		
		/// <summary>
		/// Makes a clone of this connection manager.
		/// </summary>
		/// <returns>
		/// A clone of this connection manager.
		/// </returns>
		public override object Clone()
		{
			return new MySqlConnectionManager((MySqlDbString)this.ConnectionString, this.Timeout);
		}
	}
	
	/// <summary>
	/// An implementation of a database connection string for MySQL databases.
	/// </summary>
	[Serializable()]
	public struct MySqlDbString : IDbString
	{
		public string Host;
		public string Database;
		public string UserId;
		public string Password;
		
		public MySqlDbString(string host, string db, string uid, string pwd)
		{
			this.Host = host;
			this.Database = db;
			this.UserId = uid;
			this.Password = pwd;
		}
		
		public override string ToString() 
		{
			// For example, database "shop" on "db1" gives "Provider=MySQLProv; Data Source=shop;
			// Host=db1; ..." with the user and password filled in.
			return String.Format(@"Provider=MySQLProv; Data Source={0}; Host={1}; User ID={2}; Password={3}; Command Logging=false",
				this.Database, this.Host, this.UserId, this.Password);
		}

		public static implicit operator string(MySqlDbString s) 
		{
			return s.ToString();
		}

		public override bool Equals(object o) 
		{
			try 
			{
				return (this == (MySqlDbString)o);
			} 
			catch 
			{ 
				return false; 
			}
		}
		
		public override int GetHashCode() 
		{
			return this.Host.GetHashCode() + this.Database.GetHashCode() + this.UserId.GetHashCode() + this.Password.GetHashCode();
		}
		
		public static bool operator == (MySqlDbString s1, MySqlDbString s2) 
		{
			return (s1.Host.Equals(s2.Host) && s1.Database.Equals(s2.Database) && s1.UserId.Equals(s2.UserId) && s1.Password.Equals(s2.Password));
		}
		
		public static bool operator != (MySqlDbString s1, MySqlDbString s2) 
		{
			return (!s1.Host.Equals(s2.Host) || !s1.Database.Equals(s2.Database) || !s1.UserId.Equals(s2.UserId) || !s1.Password.Equals(s2.Password));
		}
	}
}
