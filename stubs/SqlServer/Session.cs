// Part of the SQL Server stand-in: one client connection, its SQLite database and its
// transaction, and the T-SQL that the library sends and SQLite lacks.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	internal class Session
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		private static readonly byte[] Descriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
		private readonly TcpClient client;
		private readonly Stream stream;
		private readonly string folder;
		private SqliteConnection db;
		private SqliteTransaction tx;
		/// <summary>
		/// What @@ROWCOUNT gives: the rows of the last statement, changed or returned.
		/// </summary>
		private long rowCount;
		private byte packetId;

		public Session(TcpClient client, string folder)
		{
			this.client = client;
			this.stream = client.GetStream();
			this.folder = folder;
		}

		public void Run()
		{
			using(this.client)
			{
				try
				{
					byte type;
					bool reset;
					byte[] message;
					while((message = this.Receive(out type, out reset)) != null)
					{
						// A pooled connection that is handed out again starts outside any transaction.
						if(reset && this.tx != null)
						{
							this.tx.Rollback();
							this.tx = null;
						}
						Tokens answer = new Tokens();
						try
						{
							this.Answer(type, message, answer);
						}
						catch(Exception e) when (!(e is IOException))
						{
							answer = new Tokens();
							answer.Error(e.Message);
							answer.DoneToken(Tokens.Done, 0x02, 0, 0);
						}
						this.Send(answer.ToArray());
					}
				}
				catch(IOException)
				{
				}
				finally
				{
					if(this.db != null)
					{
						this.db.Dispose();
					}
				}
			}
		}

		private void Answer(byte type, byte[] message, Tokens answer)
		{
			switch(type)
			{
				case 0x12:
					answer.PreLogin();
					break;
				case 0x10:
					this.Login(message, answer);
					break;
				case 0x01:
					int headers = BitConverter.ToInt32(message, 0);
					this.Batch(Encoding.Unicode.GetString(message, headers, message.Length - headers), answer);
					break;
				case 0x03:
					this.Call(new Request(message), answer);
					break;
				case 0x0E:
					this.Transaction(new Request(message), answer);
					break;
				// Any other message, including an attention (type 0x06) that cancels a request,
				// gets an error in reply here, whereas SQL Server acknowledges an attention with a
				// DONE token that carries its attention flag.
				default:
					throw new NotSupportedException("The stand-in takes no message of type " + type + ".");
			}
		}

		/// <summary>
		/// LOGIN7: the database name stands at the offset and length found at bytes 68 and 70.
		/// </summary>
		private void Login(byte[] message, Tokens answer)
		{
			string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
			if(database.Length == 0)
			{
				database = "master";
			}
			this.db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(this.folder, database + ".db") }.ToString());
			this.db.Open();
			// SQL Server compares strings case-insensitively. A pooled SQLite connection keeps the view
			// of an earlier login.
			this.Run("create temp view if not exists information_schema_tables as select name collate nocase as table_name, " +
				"'BASE TABLE' collate nocase as table_type from sqlite_master " +
				"where type = 'table' and name not like 'sqlite%' and name <> 'sys_procedures'", null, null, 0);
			answer.Login(database);
		}

		private void Transaction(Request request, Tokens answer)
		{
			switch(request.UInt16())
			{
				// Only begin (5), commit (7) and rollback (8) are handled. Any other request type,
				// such as a savepoint, changes nothing yet still gets a DONE, and the isolation
				// level sent with a begin is ignored.
				case 5:
					this.tx = this.db.BeginTransaction();
					// Every transaction gets the same fixed descriptor, whereas SQL Server hands
					// out a new one for each.
					answer.Transaction(8, Descriptor);
					break;
				case 7:
					this.tx.Commit();
					this.tx = null;
					answer.Transaction(9, Descriptor);
					break;
				case 8:
					this.tx.Rollback();
					this.tx = null;
					answer.Transaction(10, Descriptor);
					break;
			}
			answer.DoneToken(Tokens.Done, 0, 0, 0);
		}

		/// <summary>
		/// A SQL batch. "create procedure" keeps the procedure's statements; SET FMTONLY ON asks for
		/// the columns without rows, SET NO_BROWSETABLE ON for each column's table and key.
		/// </summary>
		private void Batch(string sql, Tokens answer)
		{
			Match procedure = Regex.Match(sql, @"^\s*create\s+proc(?:edure)?\s+([\w.\[\]]+)(.*?)\bas\b(.*)$", Options);
			if(procedure.Success)
			{
				this.Procedures();
				this.Run("insert into sys_procedures (name, body) values (@name, @body)", new Dictionary<string, object>
				{
					{ "@name", Name(procedure.Groups[1].Value) }, { "@body", procedure.Groups[3].Value }
				}, null, 0);
				answer.DoneToken(Tokens.Done, 0, 0, 0);
				return;
			}
			bool schemaOnly = Regex.IsMatch(sql, @"set\s+fmtonly\s+on", Options);
			bool browse = Regex.IsMatch(sql, @"set\s+no_browsetable\s+on", Options);
			sql = Regex.Replace(sql, @"set\s+(fmtonly|no_browsetable)\s+(on|off)\s*;?", "", Options);
			long affected = this.Run(sql, null, answer, Tokens.Done, schemaOnly, browse);
			answer.DoneToken(Tokens.Done, (ushort)(affected >= 0 ? 0x10 : 0), 0, Math.Max(affected, 0));
		}

		/// <summary>
		/// RPC: sp_executesql (procedure id 10) runs its statement with the parameters that follow
		/// the statement and its declarations; a named procedure runs its statements one by one,
		/// "declare @name type = value" sets a variable, and "return" ends it with a return status.
		/// </summary>
		private void Call(Request request, Tokens answer)
		{
			ushort length = request.UInt16();
			string name = length == 0xFFFF ? "#" + request.UInt16() : Name(request.Text(length));
			request.UInt16();
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while(!request.End)
			{
				string parameter = request.Text(request.Byte());
				// The parameter's status byte is skipped, so output parameters are never sent
				// back, whereas SQL Server returns each one in a RETURNVALUE token.
				request.Byte();
				parameters.Add(new KeyValuePair<string, object>(parameter, request.Value()));
			}
			int status = 0;
			if(name == "#10")
			{
				this.Statement((string)parameters[0].Value, parameters.Skip(2), answer);
			}
			else
			{
				this.Procedures();
				object body = this.Command("select body from sys_procedures where name = @name", new Dictionary<string, object> { { "@name", name } }).ExecuteScalar();
				if(body == null)
				{
					throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
				}
				foreach(string statement in Regex.Split((string)body, @"(?im)^\s*(?=(?:select|insert|update|delete|return|declare)\b)"))
				{
					Match ret = Regex.Match(statement, @"^\s*return\b(.*)$", Options);
					if(ret.Success)
					{
						status = Convert.ToInt32(this.Command("select " + ret.Groups[1].Value, parameters).ExecuteScalar());
						break;
					}
					Match declare = Regex.Match(statement, @"^\s*declare\s+(@\w+)\s+\w+\s*=(.*)$", Options);
					if(declare.Success)
					{
						parameters.Add(new KeyValuePair<string, object>(declare.Groups[1].Value, this.Command("select " + declare.Groups[2].Value, parameters).ExecuteScalar()));
						continue;
					}
					if(statement.Trim().Length > 0)
					{
						this.Statement(statement, parameters, answer);
					}
				}
			}
			answer.ReturnStatus(status);
			answer.DoneToken(Tokens.DoneProc, 0, 0, 0);
		}

		private void Statement(string sql, IEnumerable<KeyValuePair<string, object>> parameters, Tokens answer)
		{
			long affected = this.Run(sql, parameters, answer, Tokens.DoneInProc);
			if(affected >= 0)
			{
				answer.DoneToken(Tokens.DoneInProc, 0x11, 0, affected);
			}
		}

		private void Procedures()
		{
			this.Run("create table if not exists sys_procedures (name text primary key collate nocase, body text)", null, null, 0);
		}

		/// <summary>
		/// The last part of a name such as [dbo].[spItemAdd].
		/// </summary>
		private static string Name(string name)
		{
			return name.Split('.').Last().Trim('[', ']');
		}

		private SqliteCommand Command(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
		{
			SqliteCommand command = this.db.CreateCommand();
			command.CommandText = Regex.Replace(sql, @"information_schema\.tables", "information_schema_tables", Options);
			command.CommandText = Regex.Replace(command.CommandText, "@@identity", "last_insert_rowid()", Options);
			// @@ROWCOUNT becomes the count as it stood when the command was built, so every use
			// within one batch sees the count from before that batch, whereas SQL Server updates
			// it after each statement.
			command.CommandText = Regex.Replace(command.CommandText, "@@rowcount", this.rowCount.ToString(), Options);
			command.CommandText = Regex.Replace(command.CommandText, @"\bint\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s+primary\s+key", "integer primary key autoincrement", Options);
			command.Transaction = this.tx;
			foreach(KeyValuePair<string, object> p in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
			{
				command.Parameters.AddWithValue(p.Key, p.Value);
			}
			return command;
		}

		/// <summary>
		/// Runs SQL and answers each result set; gives the rows it changed, or -1.
		/// </summary>
		private long Run(string sql, IEnumerable<KeyValuePair<string, object>> parameters, Tokens answer, byte done, bool schemaOnly = false, bool browse = false)
		{
			using(SqliteCommand command = this.Command(sql, parameters))
			using(SqliteDataReader reader = command.ExecuteReader(schemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default))
			{
				do
				{
					if(reader.FieldCount > 0)
					{
						this.Results(reader, answer, schemaOnly, browse, done);
					}
				}
				while(reader.NextResult());
				if(reader.RecordsAffected >= 0)
				{
					this.rowCount = reader.RecordsAffected;
				}
				return reader.RecordsAffected;
			}
		}

		private void Results(SqliteDataReader reader, Tokens answer, bool schemaOnly, bool browse, byte done)
		{
			DataTable schema = reader.GetSchemaTable();
			List<object[]> rows = new List<object[]>();
			while(!schemaOnly && reader.Read())
			{
				object[] values = new object[reader.FieldCount];
				reader.GetValues(values);
				rows.Add(values);
			}
			List<string> tables = new List<string>();
			Column[] columns = new Column[reader.FieldCount];
			for(int i = 0; i < columns.Length; i++)
			{
				columns[i] = this.Describe(schema.Rows[i], rows.Select(row => row[i]).FirstOrDefault(v => !(v is DBNull)), tables);
			}
			answer.ColMetadata(columns);
			if(browse)
			{
				answer.Browse(tables, columns);
			}
			rows.ForEach(row => answer.Row(columns, row));
			answer.DoneToken(done, 0x11, 0xC1, rows.Count);
			this.rowCount = rows.Count;
		}

		/// <summary>
		/// A column of a table gets its declared type, nullability and key from the table; a key
		/// column is never null, as in SQL Server. Any other column gets its type from a value.
		/// </summary>
		private Column Describe(DataRow info, object sample, List<string> tables)
		{
			Column c = new Column { Name = (string)info["ColumnName"] };
			string table = info["BaseTableName"] as string;
			string declared = null;
			if(!string.IsNullOrEmpty(table))
			{
				using(SqliteCommand command = this.Command("select type, \"notnull\", pk from pragma_table_info(@table) where name = @column",
					new Dictionary<string, object> { { "@table", table }, { "@column", info["BaseColumnName"] } }))
				using(SqliteDataReader r = command.ExecuteReader())
				{
					if(r.Read())
					{
						declared = r.GetString(0);
						c.Key = r.GetInt64(2) > 0;
						c.Nullable = r.GetInt64(1) == 0 && !c.Key;
					}
				}
				c.Identity = info["IsAutoIncrement"] is bool identity && identity;
				if(!tables.Contains(table))
				{
					tables.Add(table);
				}
				c.Table = tables.IndexOf(table) + 1;
			}
			c.SetType(declared, sample);
			return c;
		}

		private byte[] Receive(out byte type, out bool reset)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			reset = false;
			do
			{
				if(this.stream.ReadAtLeast(header, 8, false) < 8)
				{
					return null;
				}
				type = header[0];
				// On this reset flag only the transaction is undone and other session state such
				// as temp objects stays, whereas SQL Server's reset clears that state too.
				reset |= (header[1] & 0x08) != 0;
				byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
				this.stream.ReadExactly(data);
				message.Write(data);
			}
			while((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		private void Send(byte[] data)
		{
			int offset = 0;
			do
			{
				int size = Math.Min(4088, data.Length - offset);
				byte[] packet = new byte[size + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0);
				packet[2] = (byte)((size + 8) >> 8);
				packet[3] = (byte)(size + 8);
				packet[6] = ++this.packetId;
				Buffer.BlockCopy(data, offset, packet, 8, size);
				this.stream.Write(packet, 0, packet.Length);
				offset += size;
			}
			while(offset < data.Length);
		}
	}
}
