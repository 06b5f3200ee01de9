/*
 * Runs the shared manager jobs for each manager that a factory builds around a new temporary path.
 * It also checks how an output parameter is typed, and which manager class
 * ConnectionStringUtility.GetManager picks for each connection-string kind, from both the object
 * and its text.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace DralaLin.Data.Tests
{
	public class OleDbTests
	{
		static string NewFile()
		{
			// The path is only named here, not created. The factories use it as file, database or
			// data source.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
		}

		public static TheoryData<Func<string, IConnectionManager>> Managers => new TheoryData<Func<string, IConnectionManager>>
		{
			f => new AccessConnectionManager(f),
			f => new AccessConnectionManager(new AccessDbString(f)),
			f => new OleDbConnectionManager((IDbString)new OleDbString("SQLOLEDB", "localhost", f, "u", "p")),
			f => new OleDbConnectionManager((IDbString)new OraDbString(f, "scott", "tiger")),
			f => new MySqlConnectionManager(new MySqlDbString("localhost", f, "root", "p"), 30),
		};

		[Theory, MemberData(nameof(Managers))]
		public void ManagerRunsItsJobs(Func<string, IConnectionManager> make)
		{
			using(IConnectionManager m = make(NewFile()))
			{
				// A fixed table name is enough because every run gets a new path.
				ManagerJobs.Run(m, "Item", "?", "?");
			}
		}

		class OutputManager : AccessConnectionManager
		{
			public OutputManager(string file) : base(file)
			{
			}

			/// <summary>
			/// Reads a parameter back from the manager's Command by its name.
			/// </summary>
			public IDataParameter Output(string name)
			{
				return (IDataParameter)this.Command.Parameters[name];
			}
		}

		[Fact]
		public void OutputParameterTakesItsTypeAndNoValue()
		{
			using(OutputManager m = new OutputManager(NewFile()))
			{
				// SqlDbType.BigInt must come out as DbType.Int64, and before anything runs the
				// value is DBNull.
				m.AddOutputParameter("@Total", SqlDbType.BigInt);
				Assert.Equal(DbType.Int64, m.Output("@Total").DbType);
				Assert.Equal(DBNull.Value, m.Output("@Total").Value);
			}
		}

		/// <summary>
		/// OraDbString has no manager of its own and maps to OleDbConnectionManager.
		/// </summary>
		public static TheoryData<IDbString, Type> Kinds => new TheoryData<IDbString, Type>
		{
			{ new AccessDbString("a.mdb"), typeof(AccessConnectionManager) },
			{ new MsSqlDbString("h", "d", "u", "p"), typeof(SqlConnectionManager) },
			{ new MySqlDbString("h", "d", "u", "p"), typeof(MySqlConnectionManager) },
			{ new OdbcDbString("MariaDB Unicode", "h", "d", "u", "p"), typeof(OdbcConnectionManager) },
			{ new OleDbString("SQLOLEDB", "h", "d", "u", "p"), typeof(OleDbConnectionManager) },
			{ new OraDbString("h", "u", "p"), typeof(OleDbConnectionManager) },
		};

		[Theory, MemberData(nameof(Kinds))]
		public void GetManagerGivesTheManagerOfTheKind(IDbString dbs, Type manager)
		{
			Assert.IsType(manager, ConnectionStringUtility.GetManager(dbs));
			// The text route must parse back to the same kind, OraDbString included, although it
			// is absent from the round-trip cases.
			Assert.IsType(manager, ConnectionStringUtility.GetManager(dbs.ToString()));
		}
	}
}
