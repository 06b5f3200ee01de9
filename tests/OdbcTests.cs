/*
 * Runs the shared manager jobs over ODBC against a MariaDB database, reaching the manager in three
 * ways. It is built directly from a literal string, obtained from an OdbcDbString through
 * ConnectionStringUtility.GetManager, or resolved by name from an XML connection list. The tables
 * these tests make stay in the shared database, so each test takes a new table name.
 */
using System;
using System.IO;
using DralaLin.Data.Config;
using Xunit;

namespace DralaLin.Data.Tests
{
	/// <summary>
	/// Runs against the MariaDB server and database "backend" that tests/run starts and makes.
	/// </summary>
	public class OdbcTests
	{
		static readonly IDbString Backend = new OdbcDbString("MariaDB Unicode", "localhost", "backend", "backend", "backend");

		static string NewTable()
		{
			// The "N" format gives 32 hex digits without hyphens, so the name is a plain
			// identifier that no other run repeats.
			return "Item" + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void ManagerFromAStringRunsItsJobs()
		{
			using(IConnectionManager m = new OdbcConnectionManager("Driver={MariaDB Unicode};Server=localhost;Database=backend;Uid=backend;Pwd=backend"))
			{
				ManagerJobs.Run(m, NewTable(), "?", "?");
			}
		}

		[Fact]
		public void ManagerFromAnOdbcDbStringRunsItsJobs()
		{
			using(IConnectionManager m = ConnectionStringUtility.GetManager(Backend))
			{
				ManagerJobs.Run(m, NewTable(), "?", "?");
			}
		}

		[Fact]
		public void ConfigFileEntryGivesAWorkingManager()
		{
			string file = Path.GetTempFileName();
			// The named connection "main" points at the ConnectionInfo named "maria", whose Type
			// "ODBC" and child elements give the driver and login.
			File.WriteAllText(file, "<DbConnectionList><NamedConnections><DbConnection Name=\"main\" ConnectionName=\"maria\" /></NamedConnections>" +
				"<Connections><ConnectionInfo Type=\"ODBC\" Name=\"maria\"><Host>localhost</Host><Database>backend</Database>" +
				"<UserId>backend</UserId><Password>backend</Password><Driver>MariaDB Unicode</Driver></ConnectionInfo></Connections></DbConnectionList>");
			using(IConnectionManager m = new SqlConnectionList(file).GetConnection("main"))
			{
				// database() is MariaDB's function for the current database, so this shows the
				// entry reached "backend".
				Assert.Equal("backend", m.Fill("select database() as Name").Tables[0].Rows[0]["Name"]);
			}
		}
	}
}
