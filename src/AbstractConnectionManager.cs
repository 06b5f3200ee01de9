using System;
using System.Data;

namespace DralaLin.Data
{
	/// <summary>
	/// An abstract implementation of a connection manager.
	/// </summary>
	public abstract class AbstractConnectionManager : IConnectionManager, IDisposable
	{
		#region fields
		private IDbString dbs;
		private IDbConnection conn;
		private IDbTransaction tranx;
		private IDataReader reader;
		private IDbCommand command;
		/// <summary>
		/// Zero unless set, and on a command it means no time limit.
		/// </summary>
		private int timeout;
		#endregion

		#region protected properties
		/// <summary>
		/// Gets/sets the timeout for this connection.
		/// </summary>
		protected int Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}
		/// <summary>
		/// Gets/sets the database connection string.
		/// </summary>
		protected IDbString ConnectionString
		{
			get
			{
				return this.dbs;
			}
			set
			{
				this.dbs = value;
			}
		}
		/// <summary>
		/// Gets/sets the database connection.
		/// </summary>
		protected IDbConnection Connection
		{
			get
			{
				return this.conn;
			}
			set
			{
				this.conn = value;
			}
		}
		/// <summary>
		/// Gets/sets the database transaction.
		/// </summary>
		protected IDbTransaction Transaction
		{
			get
			{
				return this.tranx;
			}
			set
			{
				this.tranx = value;
			}
		}
		/// <summary>
		/// Gets/sets the datareader
		/// </summary>
		protected IDataReader Reader
		{
			get
			{
				return this.reader;
			}
			set
			{
				this.reader = value;
			}
		}
		/// <summary>
		/// Gets/sets the database command.
		/// </summary>
		protected IDbCommand Command
		{
			get
			{
				return this.command;
			}
			set
			{
				this.command = value;
			}
		}
		#endregion
		
		/// <summary>
		/// Begins a database transaction.
		/// </summary>
		public virtual void BeginTransaction()
		{
			this.CheckConnection();
			// Opens the connection if needed. Commands then pick up this transaction only if they
			// run after this call.
			this.tranx = this.conn.BeginTransaction();
		}
		
		/// <summary>
		/// Commits the current database transaction.
		/// </summary>
		public virtual void Commit()
		{
			// Commit and Rollback also close the connection, so the next command reopens it
			// outside any transaction. Calling either one without BeginTransaction throws, because
			// tranx is null.
			this.tranx.Commit();
			this.tranx = null;
			this.conn.Close();
		}
		
		/// <summary>
		/// Rolls back the current database transaction.
		/// </summary>
		public virtual void Rollback()
		{
			this.tranx.Rollback();
			this.tranx = null;
			this.conn.Close();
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
		public abstract void AddParameter(string name, object val);
		/// <summary>
		/// Adds an output parameter to the current database command.
		/// </summary>
		/// <param name="name">
		/// The name of the parameter.
		/// </param>
		/// <param name="type">
		/// The System.Data.SqlDbType of the parameter.
		/// </param>
		public abstract void AddOutputParameter(string name, SqlDbType type);
		/// <summary>
		/// Resets the current database command.
		/// </summary>
		public abstract void ResetCommand();
		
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
		public abstract int ExecuteNonQuery(string sql, CommandType type);
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <returns>
		/// Number of rows affected.
		/// </returns>
		public virtual int ExecuteNonQuery(string sql)
		{
			return this.ExecuteNonQuery(sql, CommandType.Text);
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
		public abstract IDataReader ExecuteReader(string sql, CommandType type);
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <returns>
		/// A data reader.
		/// </returns>
		public virtual IDataReader ExecuteReader(string sql)
		{
			return this.ExecuteReader(sql, CommandType.Text);
		}
		
		/// <summary>
		/// Executes a database command.
		/// </summary>
		/// <param name="sql">
		/// The SQL Statement to execute.
		/// </param>
		/// <returns>
		/// A data set.
		/// </returns>
		public virtual DataSet Fill(string sql)
		{
			// Closes any open reader first, since a connection can have only one active reader.
			this.KillReader();
			this.CheckConnection();
			
			DataSet ds = new DataSet("DataSet");
			IDataAdapter adapter = this.GetAdapter(sql, this.Connection);
			// Fills a set named "DataSet". Each result set becomes one table.
			adapter.Fill(ds);

			return ds;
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
		public abstract DataTable FillSchema(string table);
		
		/// <summary>
		/// Destroys any active DataReader.
		/// </summary>
		protected void KillReader()
		{
			if(this.reader != null)
			{
				this.reader.Close();
				this.reader = null;
			}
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
		protected abstract IDataAdapter GetAdapter(string sql, IDbConnection dbcon);
		
		/// <summary>
		/// Checks that the database connection state is Open.
		/// </summary>
		protected void CheckConnection()
		{
			// Opens the connection only if it is not already Open. A Broken or Connecting state
			// also leads to Open being called.
			if(this.conn.State != ConnectionState.Open)
			{
				this.conn.Open();
			}
		}
		
		/// <summary>
		/// Closes the database connection.
		/// </summary>
		public virtual void Close()
		{
			if(this.conn.State == ConnectionState.Open)
			{
				this.conn.Close();
			}
			this.conn.Dispose();
		}
		
		/// <summary>
		/// Disposes of this database connection.
		/// </summary>
		public virtual void Dispose()
		{
			// Reads State before the null test, so a null connection throws here.
			if(this.conn.State == ConnectionState.Open)
			{
				this.conn.Close();
			}
			
			if(this.conn != null)
			{
				this.conn.Dispose();
			}
			
			if(this.tranx != null)
			{
				this.tranx.Dispose();
			}
			
			if(this.reader != null)
			{
				// The reader is disposed after its connection has already been closed.
				this.reader.Dispose();
			}
			
			if(this.command != null)
			{
				this.command.Dispose();
			}
		}
		
		/// <summary>
		/// Makes a clone of this connection manager.
		/// </summary>
		/// <returns>
		/// A clone of this connection manager.
		/// </returns>
		public abstract object Clone();
	}
}
