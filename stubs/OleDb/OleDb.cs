// A stand-in for System.Data.OleDb, which does not run where OLE DB is missing (not Windows).
// It keeps the classes and members that the library calls and hands the work to
// Microsoft.Data.Sqlite: the database is the SQLite file that the connection string's
// Data Source names, whatever the provider.
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// A connection to the SQLite file named by an OLE DB connection string's Data Source.
	/// </summary>
	public class OleDbConnection : SqliteConnection
	{
		public OleDbConnection(string connectionString) : base(SqliteString(connectionString))
		{
		}

		private static string SqliteString(string connectionString)
		{
			object file;
			new DbConnectionStringBuilder { ConnectionString = connectionString }.TryGetValue("Data Source", out file);
			return new SqliteConnectionStringBuilder { DataSource = Convert.ToString(file) }.ToString();
		}

		public override SqliteCommand CreateCommand()
		{
			return new OleDbCommand { Connection = this, Transaction = this.Transaction };
		}

		/// <summary>
		/// A command made through IDbConnection has no transaction, as in OLE DB; SQLite's own commit
		/// and rollback use CreateCommand, which gives the pending one.
		/// </summary>
		protected override DbCommand CreateDbCommand()
		{
			return new OleDbCommand { Connection = this };
		}
	}

	/// <summary>
	/// A command whose '?' markers take the parameters in the order they were added, and which
	/// drops a transaction that has been committed or rolled back, as OLE DB does.
	/// </summary>
	public class OleDbCommand : SqliteCommand
	{
		public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
		{
			this.Ready();
			return base.ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			this.Ready();
			return base.ExecuteNonQuery();
		}

		private void Ready()
		{
			if(this.Transaction != null && this.Transaction.Connection == null)
			{
				this.Transaction = null;
			}
			int marker = 0;
			this.CommandText = Regex.Replace(this.CommandText, @"'[^']*'|\?\d*", m => m.Value[0] == '?' ? "?" + ++marker : m.Value);
			int position = 0;
			foreach(SqliteParameter p in this.Parameters)
			{
				if(marker > 0 && p.Direction == ParameterDirection.Input)
				{
					p.ParameterName = "?" + ++position;
				}
			}
		}
	}

	/// <summary>
	/// A parameter; one that is not an input is kept on the command but never bound.
	/// </summary>
	public class OleDbParameter : SqliteParameter
	{
		private ParameterDirection direction = ParameterDirection.Input;

		public OleDbParameter(string name, object value) : base(name, value)
		{
		}

		public override ParameterDirection Direction
		{
			get
			{
				return this.direction;
			}
			set
			{
				this.direction = value;
			}
		}
	}

	/// <summary>
	/// Fill and FillSchema come from DbDataAdapter; SQLite gives the column types and the key.
	/// </summary>
	public class OleDbDataAdapter : DbDataAdapter
	{
		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			this.SelectCommand = selectCommand;
		}

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
			: this((OleDbCommand)((IDbConnection)selectConnection).CreateCommand())
		{
			this.SelectCommand.CommandText = selectCommandText;
		}

		/// <summary>
		/// SQLite lets a key column hold null, so the base makes the key a unique constraint; OLE DB
		/// providers report key columns as not null, and the key becomes the primary key.
		/// </summary>
		protected override DataTable FillSchema(DataTable dataTable, SchemaType schemaType, IDbCommand command, CommandBehavior behavior)
		{
			base.FillSchema(dataTable, schemaType, command, behavior);
			bool closed = command.Connection.State != ConnectionState.Open;
			if(closed)
			{
				command.Connection.Open();
			}
			using(IDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
			{
				dataTable.PrimaryKey = reader.GetSchemaTable().Select("IsKey = true").Select(row => dataTable.Columns[(string)row["ColumnName"]]).ToArray();
			}
			if(closed)
			{
				command.Connection.Close();
			}
			return dataTable;
		}
	}
}
