/*
 * Holds host, user and password for an Oracle connection and formats them into an OLE DB string
 * with a fixed provider.
 */
using System;

namespace DralaLin.Data
{
	[Serializable]
	public struct OraDbString : IDbString
	{
		public string Host;
		public string UserId;
		public string Password;

		public OraDbString(string host, string uid, string pwd)
		{
			this.Host = host;
			this.UserId = uid;
			this.Password = pwd;
		}

		public override string ToString()
		{
			// Host becomes the Data Source value; there is no separate database part.
			return string.Format("Provider=MSDAORA.1;Data Source={0};User ID={1};Password={2};Persist Security Info=False",Host,UserId,Password);
		}

		public static implicit operator string(OraDbString s)
		{
			return s.ToString();
		}

		public override bool Equals(object o)
		{
			try
			{
				// An object that is not an OraDbString, or null, makes the cast throw, and the
				// catch turns that into false.
				return ((this == (OraDbString)o) ? true : false);
			}
			catch
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			return this.Host.GetHashCode()+this.UserId.GetHashCode()+this.Password.GetHashCode();
		}

		public static bool operator ==(OraDbString s1, OraDbString s2)
		{
			// All three fields must match, compared with string.Equals, which is case-sensitive.
			return (s1.Host.Equals(s2.Host) &&
				s1.UserId.Equals(s2.UserId) &&
				s1.Password.Equals(s2.Password));
		}

		public static bool operator !=(OraDbString s1, OraDbString s2)
		{
			return (!s1.Host.Equals(s2.Host) ||
				!s1.UserId.Equals(s2.UserId) ||
				!s1.Password.Equals(s2.Password));
		}

	}
}
