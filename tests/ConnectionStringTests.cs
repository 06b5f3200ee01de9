/*
 * Checks that each connection-string class writes a fixed text, compares by value through ==, !=
 * and Equals, and can be rebuilt from its text by ConnectionStringUtility.ParseConnectionString.
 * Most cases are table-driven theories. The remaining facts cover other key spellings the parser
 * reads, and the MsSqlDbString constructor that takes a bool in place of a password.
 */
using System;
using Xunit;

namespace DralaLin.Data.Tests
{
	public class ConnectionStringTests
	{
		/// <summary>
		/// Each row holds a value, an equal value, a value that differs in one argument, and the
		/// exact text the first must write. The second MsSql value leaves out the timeout that the
		/// first gives as 30, yet the test needs the two to compare equal.
		/// </summary>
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
			// The dynamic casts make == and != bind at run time to the operators of the concrete
			// class; on the interface type they would compare references.
			Assert.True((dynamic)x == (dynamic)same);
			Assert.True((dynamic)x != (dynamic)other);
			Assert.True(x.Equals(same));
			Assert.False(x.Equals(other));
			// A string holding the same text must not count as equal.
			Assert.False(x.Equals(text));
			Assert.False(x.Equals(null));
		}

		/// <summary>
		/// Round-trip cases: the parser must turn the text of each one back into an equal object.
		/// </summary>
		public static TheoryData<IDbString> Written => new TheoryData<IDbString>
		{
			new AccessDbString("a.mdb"),
			new MsSqlDbString("h", "d", "u", "p"),
			new MySqlDbString("h", "d", "u", "p"),
			new OleDbString("SQLOLEDB", "h", "d", "u", "p"),
			new OdbcDbString("MariaDB Unicode", "h", "d", "u", "p"),
		};

		[Theory, MemberData(nameof(Written))]
		public void ParserGivesBackWhatAStringWrites(IDbString x)
		{
			// Assert.Equal uses the value equality tested above, so the parser must give back the
			// same kind with the same parts.
			Assert.Equal(x, ConnectionStringUtility.ParseConnectionString(x.ToString()));
		}

		[Fact]
		public void ParserReadsOtherSpellings()
		{
			Assert.Equal(new AccessDbString("a.mdb"), ConnectionStringUtility.ParseConnectionString("Provider=Microsoft.Jet.OLEDB.4.0; Dbq=a.mdb"));
			// Data Source, Initial Catalog, User Id and Password are read as aliases. The password
			// "a=b" shows that only the first '=' of a pair splits key from value.
			Assert.Equal(new MsSqlDbString("srv", "db", "u", "a=b"), ConnectionStringUtility.ParseConnectionString("Data Source=srv; Initial Catalog=db; User Id=u; Password=a=b;"));
		}

		[Fact]
		public void TrustedIsTakenFromTheArgument()
		{
			// With false the password comes out empty and no timeout is written. With true,
			// Trusted_Connection=Yes takes the place of Pwd, and the 5 is written as the timeout.
			Assert.Equal("Server=h; Database=d; Uid=u; Pwd=;", new MsSqlDbString("h", "d", "u", false).ToString());
			Assert.Equal("Server=h; Database=d; Uid=u; Trusted_Connection=Yes;Connect Timeout=5;", new MsSqlDbString("h", "d", "u", true, 5).ToString());
		}
	}
}
