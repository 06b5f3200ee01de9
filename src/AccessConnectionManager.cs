using System;
using System.Data;
using System.Data.OleDb;

namespace DralaLin.Data
{
	/// <summary>
	/// An implementation of an AbstractConnectionManager for
	/// Microsoft Access databases.
	/// </summary>
	public class AccessConnectionManager : AbstractConnectionManager
	{
		/// <summary>
		/// Initializes a new instance of the AccessConnectionManager class.
		/// </summary>
		/// <param name="database">
		/// File path of a Microsoft access database.
		/// </param>
		public AccessConnectionManager(string database)
		{
			this.ConnectionString = new AccessDbString(database);
			this.Connection = new OleDbConnection(this.ConnectionString.ToString());
		}
		
		/// <summary>
		/// Initializes a new instance of the AccessConnectionManager class.
		/// </summary>
		/// <param name="adbs">
		/// Microsoft access database string.
		/// </param>
		public AccessConnectionManager(AccessDbString adbs)
		{
			this.ConnectionString = adbs;
			this.Connection = new OleDbConnection(this.ConnectionString.ToString());
		}
		
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <param name="type">
		/// The type of command..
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
				// The command is created once and reused. Parameters build up across calls until
				// ResetCommand is called.
				this.Command = this.Connection.CreateCommand();
			}

			if(this.Transaction != null)
			{
				// Attaches the current transaction on every call. After Commit, the last
				// transaction stays set on the reused command.
				this.Command.Transaction = this.Transaction;
			}
			
			this.Command.CommandText = sql;
			this.Command.CommandType = type;
			return this.Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Retrieves an adapter for this implementation.
		/// </summary>
		/// <param name="sql">
		/// A sql command.
		/// </param>
		/// <param name="dbcon">
		/// A database connection.
		/// </param>
		/// <returns>
		/// A data adapter.
		/// </returns>
		protected override IDataAdapter GetAdapter(string sql, IDbConnection dbcon)
		{
			IDbDataAdapter adapter = new OleDbDataAdapter(sql, (OleDbConnection)dbcon);
			adapter.SelectCommand.Transaction = this.Transaction;
			return adapter;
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
		/// The System.Data.SqlDbType of the parameter.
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
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <param name="type">
		/// The type of command..
		/// </param>
		/// <returns>
		/// A data reader.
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
			this.Reader = this.Command.ExecuteReader();
			
			return this.Reader;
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
			// The "as" cast always succeeds here, because GetAdapter returns an OleDbDataAdapter.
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
			// The clone gets a new, unopened connection, and the current transaction, command and
			// reader are not carried over.
			return new AccessConnectionManager((AccessDbString)this.ConnectionString);
		}
	}
	
	/// <summary>
	/// An implementation of a database connection string for Microsoft Access databases.
	/// </summary>
	public struct AccessDbString : IDbString
	{
		/// <summary>
		/// Equality and hashing call methods on FileName, so a null FileName throws.
		/// </summary>
		public string FileName;
		public string UserId;
		public string Password;
		
		public AccessDbString(string filename)
		{
			this.FileName = filename;
		}
		
		public AccessDbString(string filename, string uid, string pwd)
		{
			this.FileName = filename;
			this.UserId = uid;
			this.Password = pwd;
		}
		
		public override string ToString() 
		{
			return string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}",
				this.FileName);
		}
		
		public static implicit operator string(AccessDbString s) 
		{
			return s.ToString();
		}

		public override bool Equals(object o) 
		{
			try 
			{
				// The cast throws for null or any other type, and that is caught as not equal.
				return (this == (AccessDbString)o);
			} 
			catch 
			{ 
				return false; 
			}
		}
		
		public override int GetHashCode() 
		{
			// Mixes in the struct's base hash, which is derived from its fields.
			return base.GetHashCode() + this.FileName.GetHashCode();
		}
		
		public static bool operator == (AccessDbString s1, AccessDbString s2) 
		{
			return s1.FileName.Equals(s2.FileName);
		}
		
		public static bool operator != (AccessDbString s1, AccessDbString s2) 
		{
			return !s1.FileName.Equals(s2.FileName);
		}
	}
}
