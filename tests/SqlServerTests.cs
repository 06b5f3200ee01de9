using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DralaLin.Data.Config;
using DralaLin.Data.Script;
using Xunit;

namespace DralaLin.Data.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in on a free loopback port with its databases in a new folder.
	/// </summary>
	public class SqlServerFixture
	{
		public readonly string Host;

		public SqlServerFixture()
		{
			// Port 0 lets the system choose a free port. The started listener itself is handed to
			// the server thread, so the port stays held from choosing to serving.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// "address,port" is the form SQL Server clients use to name a port.
			this.Host = "127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port;
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			// As a background thread the server does not keep the test process alive after the
			// tests end.
			new Thread(() => SqlServerStandIn.Program.Serve(listener, folder)) { IsBackground = true }.Start();
		}

		public MsSqlDbString NewDatabase()
		{
			// A random name per call keeps tables of different tests apart.
			return new MsSqlDbString(this.Host, "db" + Guid.NewGuid().ToString("N"), "sa", "pw");
		}
	}

	public class SqlServerTests : IClassFixture<SqlServerFixture>
	{
		/// <summary>
		/// Id is an identity column, so the scripted add procedure leaves it out and returns the
		/// new value.
		/// </summary>
		const string Person = "create table Person (Id int identity(1,1) primary key, Name varchar(50) not null, Born datetime)";
		readonly SqlServerFixture server;

		public SqlServerTests(SqlServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// Shows the return value that a procedure call gave to an output parameter.
		/// </summary>
		class ProcedureManager : SqlConnectionManager
		{
			public ProcedureManager(MsSqlDbString dbs) : base(dbs)
			{
			}

			public object Returned(string name)
			{
				// Reads the value a parameter holds after execution, for the output parameters the
				// procedures fill.
				return ((IDataParameter)this.Command.Parameters[name]).Value;
			}
		}

		static string Script(DataSet ds)
		{
			StringWriter writer = new StringWriter();
			new SqlProcedureScriptor(ds).Script(writer);
			return writer.ToString();
		}

		/// <summary>
		/// One manager is built from the MsSqlDbString with a timeout, the other from its written
		/// text.
		/// </summary>
		public static TheoryData<Func<MsSqlDbString, IConnectionManager>> Managers => new TheoryData<Func<MsSqlDbString, IConnectionManager>>
		{
			dbs => new SqlConnectionManager(dbs, 30),
			dbs => new SqlConnectionManager(dbs.ToString()),
		};

		[Theory, MemberData(nameof(Managers))]
		public void ManagerRunsItsJobs(Func<MsSqlDbString, IConnectionManager> make)
		{
			using(IConnectionManager m = make(this.server.NewDatabase()))
			{
				ManagerJobs.Run(m, "Item", "@Id", "@Name");
			}
		}

		[Fact]
		public void FillSchemaTellsKeyLengthAndIdentityAndBadSqlRaises()
		{
			using(IConnectionManager m = new SqlConnectionManager(this.server.NewDatabase()))
			{
				m.ExecuteNonQuery(Person);
				DataTable dt = m.FillSchema("Person");
				Assert.Equal("Id", Assert.Single(dt.PrimaryKey).ColumnName);
				Assert.True(dt.Columns["Id"].AutoIncrement);
				Assert.Equal(typeof(int), dt.Columns["Id"].DataType);
				Assert.Equal(50, dt.Columns["Name"].MaxLength);
				Assert.False(dt.Columns["Name"].AllowDBNull);
				Assert.Equal(typeof(DateTime), dt.Columns["Born"].DataType);
				// A statement on a missing table raises SqlException rather than failing silently.
				Assert.Throws<SqlException>(() => m.ExecuteNonQuery("insert into Nowhere values (1)"));
			}
		}

		[Fact]
		public void ScriptedProceduresAddAndUpdateRows()
		{
			using(ProcedureManager m = new ProcedureManager(this.server.NewDatabase()))
			{
				m.ExecuteNonQuery(Person);
				DataSet ds = new DataSet();
				ds.Tables.Add(m.FillSchema("Person"));
				// GO is a batch separator, not SQL, so the script is cut at lines holding only GO
				// (with an optional \r). The empty pieces after the last GO are dropped.
				foreach(string procedure in Regex.Split(Script(ds), @"^GO\r?$", RegexOptions.Multiline).Where(p => p.Trim().Length > 0))
				{
					m.ExecuteNonQuery(procedure);
				}
				foreach(string name in new[] { "Ann", "Bob" })
				{
					// Each call starts from an empty parameter list, so the previous call's
					// parameters are not passed again.
					m.ResetCommand();
					m.AddParameter("@Name", name);
					m.AddParameter("@Born", new DateTime(1990, 5, 17, 8, 30, 0));
					m.AddOutputParameter("@Id", SqlDbType.Int);
					m.ExecuteNonQuery("spPersonAdd", CommandType.StoredProcedure);
				}
				// The second insert got identity 2, and the output parameter holds the value of
				// the last call.
				Assert.Equal(2, m.Returned("@Id"));
				// Id 9 matches no row, so @Count is 0. Id 1 is Ann's row, so one row changes, Born
				// becomes null and the name becomes Amy.
				foreach((int id, int count) in new[] { (9, 0), (1, 1) })
				{
					m.ResetCommand();
					m.AddParameter("@Id", id);
					m.AddParameter("@Name", "Amy");
					m.AddParameter("@Born", DBNull.Value);
					m.AddOutputParameter("@Count", SqlDbType.Int);
					m.ExecuteNonQuery("spPersonUpd", CommandType.StoredProcedure);
					Assert.Equal(count, m.Returned("@Count"));
				}
				DataTable rows = m.Fill("select * from Person order by Id").Tables[0];
				Assert.Equal(new[] { "Amy", "Bob" }, ManagerJobs.Names(rows));
				Assert.Equal(DBNull.Value, rows.Rows[0]["Born"]);
				Assert.Equal(new DateTime(1990, 5, 17, 8, 30, 0), rows.Rows[1]["Born"]);
			}
		}

		[Fact]
		public void SchemaBuilderListsTablesWithKeysForTheScriptor()
		{
			using(IConnectionManager m = new SqlConnectionManager(this.server.NewDatabase()))
			{
				m.ExecuteNonQuery(Person);
				m.ExecuteNonQuery("create table album (Code varchar(10) primary key, Title varchar(80))");
				DataSet ds = new SqlSchemaBuilder(m).BuildSchema();
				// The expected order puts album before Person, which an ordinal comparison of the
				// names would reverse.
				Assert.Equal(new[] { "album", "Person" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
				Assert.Equal("Code", Assert.Single(ds.Tables["album"].PrimaryKey).ColumnName);
				string script = Script(ds);
				// Code is a varchar key without identity, so the update procedure takes it first,
				// followed by Title.
				Assert.Contains("create procedure spalbumUpd\n@Code varchar (10), \n@Title varchar (80)\n", script);
				Assert.Contains("create procedure spPersonAdd\n@Name varchar (50), \n@Born datetime\n", script);
			}
		}

		[Fact]
		public void LoginAgainFindsTheTablesOfTheDatabase()
		{
			MsSqlDbString dbs = this.server.NewDatabase();
			using(IConnectionManager m = new SqlConnectionManager(dbs))
			{
				m.ExecuteNonQuery("create table Note (Id int primary key)");
			}
			// Clearing the pools makes the second manager open a new login instead of reusing the
			// first connection.
			SqlConnection.ClearAllPools();
			using(IConnectionManager m = new SqlConnectionManager(dbs))
			{
				Assert.Equal("Note", Assert.Single(new SqlSchemaBuilder(m).BuildSchema().Tables.Cast<DataTable>()).TableName);
			}
		}

		[Fact]
		public void ValuesOfEachTypeGoInAndComeBackAndScriptAsTheirTypes()
		{
			using(IConnectionManager m = new SqlConnectionManager(this.server.NewDatabase()))
			{
				m.ExecuteNonQuery("create table Sale (Id int primary key, Price numeric(10,2), Fee money, Rate real, Code uniqueidentifier, Note text, Data image)");
				DataTable dt = m.FillSchema("Sale");
				// numeric and money both come back as decimal, real as float and uniqueidentifier
				// as Guid.
				Assert.Equal(new[] { typeof(decimal), typeof(decimal), typeof(float), typeof(Guid) }, new[] { "Price", "Fee", "Rate", "Code" }.Select(c => dt.Columns[c].DataType));
				DataSet ds = new DataSet();
				ds.Tables.Add(dt);
				// money is scripted as numeric because the script follows the .NET type, which is
				// decimal for both.
				Assert.Contains("@Price numeric, \n@Fee numeric, \n@Rate real, \n@Code uniqueidentifier, \n@Note text", Script(ds));
				// The values follow the column order. The 5000-character note and the 9000-byte
				// image are both larger than 8000, the largest fixed length of SQL Server varchar
				// and varbinary. (byte)i wraps modulo 256.
				object[] values = { 1, 12.50m, 3.2500m, 1.5f, Guid.NewGuid(), new string('x', 5000), Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray() };
				for(int i = 0; i < values.Length; i++)
				{
					m.AddParameter("@" + dt.Columns[i].ColumnName, values[i]);
				}
				m.ExecuteNonQuery("insert into Sale values (@Id, @Price, @Fee, @Rate, @Code, @Note, @Data)");
				m.ResetCommand();
				Assert.Equal(values, m.Fill("select * from Sale").Tables[0].Rows[0].ItemArray);
				IDataReader reader = m.ExecuteReader("select Price from Sale");
				Assert.True(reader.Read());
				// The text keeps the column's two decimals: 12.50, not 12.5.
				Assert.Equal("12.50", reader.GetValue(0).ToString());
				reader.Close();
			}
		}

		[Fact]
		public void ConfigFileSqlEntriesGiveWorkingManagers()
		{
			MsSqlDbString dbs = this.server.NewDatabase();
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<DbConnectionList><NamedConnections><DbConnection Name=\"main\" ConnectionName=\"sql\" /></NamedConnections>" +
				"<Connections><ConnectionInfo Type=\"SQL\" Name=\"sql\"><Host>" + dbs.Host + "</Host><Database>" + dbs.Database + "</Database>" +
				"<UserId>sa</UserId><Password>pw</Password></ConnectionInfo></Connections></DbConnectionList>");
			// MsSqlConnectionList and SqlConnectionList read the same file and both resolve "main"
			// to the same database. Rows written through the first are therefore read back through
			// the second.
			using(IConnectionManager first = new MsSqlConnectionList(file).GetConnection("main"))
			using(IConnectionManager second = new SqlConnectionList(file).GetConnection("main"))
			{
				first.ExecuteNonQuery("create table Note (Id int primary key, Name varchar(20))");
				first.ExecuteNonQuery("insert into Note values (1, 'kept')");
				Assert.Equal(new[] { "kept" }, ManagerJobs.Names(second.Fill("select Name from Note").Tables[0]));
			}
		}
	}
}
