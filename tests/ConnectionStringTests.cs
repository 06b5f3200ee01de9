using System;
using Xunit;

namespace DralaLin.Data.Tests
{
	public class ConnectionStringTests
	{
		public static TheoryData<IDbString, IDbString, IDbString, string> Strings => new TheoryData<IDbString, IDbString, IDbString, string>
		{
			{ new AccessDbString("a.mdb"), new AccessDbString("a.mdb"), new AccessDbString("b.mdb"),
				"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=a.mdb" },
			{ new MsSqlDbString("h", "d", "u", "p", 30), new MsSqlDbString("h", "d", "u", "p"), new MsSqlDbString("h", "e", "u", "p"),
				"Server=h; Database=d; Uid=u; Pwd=p;Connect Timeout=30;" },
			{ new MySqlDbString("h", "d", "u", "p"), new MySqlDbString("h", "d", "u", "p"), new MySqlDbString("h", "d", "u", "q"),
				"Provider=MySQLProv; Data Source=d; Host=h; User ID=u; Password=p; Command Logging=false" },
			{ new OdbcDbString("MariaDB Unicode", "h", "d", "u", "p"), new OdbcDbString("MariaDB Unicode", "h", "d", "u", "p"), new OdbcDbString("MariaDB Unicode", "g", "d", "u", "p"),
				"Driver={MariaDB Unicode}; Server=h; Database=d; Uid=u; Pwd=p" },
			{ new OleDbString("SQLOLEDB", "h", "d", "u", "p"), new OleDbString("SQLOLEDB", "h", "d", "u", "p"), new OleDbString("SQLOLEDB", "h", "d", "v", "p"),
				"Provider=SQLOLEDB; Data Source=d; Host=h; User ID=u; Password=p;" },
			{ new OraDbString("h", "u", "p"), new OraDbString("h", "u", "p"), new OraDbString("h", "u", "q"),
				"Provider=MSDAORA.1;Data Source=h;User ID=u;Password=p;Persist Security Info=False" },
		};

		[Theory, MemberData(nameof(Strings))]
		public void StringWritesItsPartsAndComparesByValue(IDbString x, IDbString same, IDbString other, string text)
		{
			Assert.Equal(text, x.ToString());
			Assert.True((dynamic)x == (dynamic)same);
			Assert.True((dynamic)x != (dynamic)other);
			Assert.True(x.Equals(same));
			Assert.False(x.Equals(other));
			Assert.False(x.Equals(text));
			Assert.False(x.Equals(null));
		}

		[Theory]
		[InlineData("Server=h; Database=d; Uid=u; Pwd=p;", typeof(MsSqlDbString))]
		[InlineData("Provider=MySQLProv; Data Source=d; Host=h", typeof(MySqlDbString))]
		[InlineData("Provider=Microsoft.Jet.OLEDB.4.0; Dbq=a.mdb", typeof(AccessDbString))]
		[InlineData("Provider=SQLOLEDB; Data Source=d", typeof(OleDbString))]
		[InlineData("Driver={MariaDB Unicode}; Server=h", typeof(OdbcDbString))]
		public void ParserTellsTheKindsApart(string text, Type kind)
		{
			Assert.IsType(kind, ConnectionStringUtility.ParseConnectionString(text));
		}
	}
}
