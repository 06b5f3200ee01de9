/*
 * Holds the parts of an OLE DB connection string, formats them with the database as the data
 * source, and compares two values by host, database, user and password.
 */
using System;

namespace DralaLin.Data
{
	[Serializable]
	public struct OleDbString : IDbString
	{
		public string Provider;
		public string Host;
		public string Database;
		public string UserId;
		public string Password;

		public OleDbString(string prov, string host, string db, string uid, string pwd)
		{
			this.Provider = prov;
			this.Host = host;
			this.Database = db;
			this.UserId = uid;
			this.Password = pwd;
		}

		public override string ToString()
		{
			// Database fills Data Source and Host goes to a separate Host key; Provider p and
			// Database d give "Provider=p; Data Source=d; Host=...".
			return string.Format("Provider={0}; Data Source={1}; Host={2}; User ID={3}; Password={4};",Provider,Database,Host,UserId,Password);
		}

		public static implicit operator string(OleDbString s)
		{
			return s.ToString();
		}

		public override bool Equals(object o)
		{
			try
			{
				// Any object that is not an OleDbString, including null, makes the cast throw and
				// Equals return false.
				return ((this == (OleDbString)o) ? true : false);
			}
			catch
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Provider is left out of the hash, as it is left out of the == operator.
			return this.Host.GetHashCode()+this.Database.GetHashCode()+this.UserId.GetHashCode()+this.Password.GetHashCode();
		}

		public static bool operator ==(OleDbString s1, OleDbString s2)
		{
			return (s1.Host.Equals(s2.Host) &&
				s1.Database.Equals(s2.Database) &&
				s1.UserId.Equals(s2.UserId) &&
				s1.Password.Equals(s2.Password));
		}

		public static bool operator !=(OleDbString s1, OleDbString s2)
		{
			return (!s1.Host.Equals(s2.Host) ||
				!s1.Database.Equals(s2.Database) ||
				!s1.UserId.Equals(s2.UserId) ||
				!s1.Password.Equals(s2.Password));
		}

	}
}
