/*
 * Holds the parts of an ODBC connection string, formats them into the string a connection opens
 * with, and compares two values by host, database, user and password.
 */
using System;

namespace DralaLin.Data
{
	[Serializable]
	public struct OdbcDbString : IDbString
	{
		public string Driver;
		public string Host;
		public string Database;
		public string UserId;
		public string Password;

		public OdbcDbString(string drv, string host, string db, string uid, string pwd)
		{
			this.Driver = drv;
			this.Host = host;
			this.Database = db;
			this.UserId = uid;
			this.Password = pwd;
		}

		public static OdbcDbString Parse(string dbs)
		{
			return (OdbcDbString)ConnectionStringUtility.ParseConnectionString(dbs);
		}

		public override string ToString()
		{
			// The braces are passed as arguments because literal braces in a format string would
			// need escaping; Driver d and Host h give "Driver={d}; Server=h; ...".
			return string.Format("Driver={0}{1}{2}; Server={3}; Database={4}; Uid={5}; Pwd={6}","{",Driver,"}",Host,Database,UserId,Password);
		}

		public static implicit operator string(OdbcDbString s)
		{
			return s.ToString();
		}

		public override bool Equals(object o)
		{
			try
			{
				// An object of another type, or null, makes the cast throw, and the catch turns
				// that into false.
				return ((this == (OdbcDbString)o) ? true : false);
			}
			catch
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Driver is left out, matching the == operator; the int sum wraps on overflow in an
			// unchecked context.
			return this.Host.GetHashCode()+this.Database.GetHashCode()+this.UserId.GetHashCode()+this.Password.GetHashCode();
		}

		public static bool operator ==(OdbcDbString s1, OdbcDbString s2)
		{
			return (s1.Host.Equals(s2.Host) &&
				s1.Database.Equals(s2.Database) &&
				s1.UserId.Equals(s2.UserId) &&
				s1.Password.Equals(s2.Password));
		}

		public static bool operator !=(OdbcDbString s1, OdbcDbString s2)
		{
			return (!s1.Host.Equals(s2.Host) ||
				!s1.Database.Equals(s2.Database) ||
				!s1.UserId.Equals(s2.UserId) ||
				!s1.Password.Equals(s2.Password));
		}
	}
}
