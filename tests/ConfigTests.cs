/*
 * xUnit tests for the connection-list config, run against the data/connections.xml fixture. They
 * cover serializing, a write-then-read round trip, and looking up connection strings by name
 * through SqlConnectionList and MsSqlConnectionList. The expected values rely on the fixture's
 * exact entries and order, so indexes such as 6 and 7 and names such as "sql" or "oledb" must
 * change with it.
 */
using System;
using System.IO;
using System.Xml;
using DralaLin.Data.Config;
using Xunit;

namespace DralaLin.Data.Tests
{
	public class ConfigTests
	{
		/// <summary>
		/// The path is resolved from AppContext.BaseDirectory, so the fixture must sit in a data
		/// folder beside the test binaries whatever the working directory is.
		/// </summary>
		static readonly string File = Path.Combine(AppContext.BaseDirectory, "data", "connections.xml");

		/// <summary>
		/// Both equality and the rendered text are checked, so a string whose Equals ignores
		/// something that ToString writes, or the reverse, still fails.
		/// </summary>
		static void Same(IDbString expected, IDbString actual)
		{
			Assert.Equal(expected, actual);
			Assert.Equal(expected.ToString(), actual.ToString());
		}

		[Fact]
		public void SerializeDropsTheDeclarationAndNamespaces()
		{
			XmlDocument doc = new DbConnectionListSerializer().Serialize(DbConnectionListSerializer.ReadFile(File));
			Assert.Equal("DbConnectionList", doc.FirstChild.Name);
			Assert.DoesNotContain("xmlns", doc.OuterXml);
		}

		[Fact]
		public void WriteFileThenReadFileGivesBackTheLists()
		{
			DbConnectionList list = DbConnectionListSerializer.ReadFile(File);
			// GetTempFileName has already created an empty file, so WriteFile writes over an
			// existing file here, and true reports success.
			string copy = Path.GetTempFileName();
			Assert.True(DbConnectionListSerializer.WriteFile(copy, list));
			DbConnectionList back = DbConnectionListSerializer.ReadFile(copy);
			Assert.Equal(list.NamedConnections.DbConnections.Length, back.NamedConnections.DbConnections.Length);
			Assert.Equal("NoSuchInfo", back.NamedConnections.DbConnections[7].ConnectionName);
			ConnectionInfo odbc = back.Connections.ConnectionInfos[6];
			Assert.Equal(ConnectionType.ODBC, odbc.Type);
			Assert.Equal("MariaDB Unicode", odbc.Driver);
			Assert.True(back.Connections.ConnectionInfos[1].UserId.Trusted);
			Assert.Equal("SQLOLEDB", back.Connections.ConnectionInfos[5].Provider);
		}

		[Fact]
		public void SqlConnectionListGivesEveryTypeByName()
		{
			SqlConnectionList list = new SqlConnectionList(File);
			Same(new MsSqlDbString("sqlhost", "shop", "sa", "pw"), list.GetConnectionString("sql"));
			Same(new MySqlDbString("myhost", "shop", "root", "pw"), list.GetConnectionString("mysql"));
			Same(new AccessDbString("shop.mdb"), list.GetConnectionString("access"));
			Same(new OraDbString("orahost", "scott", "tiger"), list.GetConnectionString("oracle"));
			Same(new OleDbString("SQLOLEDB", "olehost", "shop", "u", "pw"), list.GetConnectionString("oledb"));
			Same(new OdbcDbString("MariaDB Unicode", "odbchost", "shop", "u", "pw"), list.GetConnectionString("odbc"));
			Assert.Null(list.GetConnectionString("lost"));
			Assert.Null(list.GetConnectionString("nope"));
			// Assert.Throws matches the exact type, so a missing file must raise System.Exception
			// itself and not a subclass.
			Assert.Throws<Exception>(() => new SqlConnectionList("missing.xml"));
		}

		[Fact]
		public void MsSqlConnectionListGivesSqlEntriesOnly()
		{
			MsSqlConnectionList list = new MsSqlConnectionList(File);
			Same(new MsSqlDbString("sqlhost", "shop", "sa", "pw"), list.GetConnectionString("sql"));
			Assert.Contains("Trusted_Connection=Yes", list.GetConnectionString("trusted").ToString());
			Assert.Null(list.GetConnectionString("mysql"));
			Assert.Null(list.GetConnection("nope"));
			Assert.Throws<Exception>(() => new MsSqlConnectionList("missing.xml"));
		}
	}
}
