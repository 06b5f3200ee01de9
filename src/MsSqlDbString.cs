/*
 * Holds the parts of a SQL Server connection string and renders them through ToString or the
 * implicit string conversion; equality and hashing compare only Host, Database, UserId and
 * Password, so Trusted and Timeout do not affect them.
 */
using System;
using System.Data.SqlClient;

using DralaLin.Data.Config;

namespace DralaLin.Data
{
	/// <summary>
	/// An implementation of a database connection string for Microsoft SQL databases.
	/// </summary>
	[Serializable()]
	public struct MsSqlDbString : IDbString
	{
		public string Host;
		public string Database;
		public string UserId;
		public string Password;
		public bool Trusted;
		/// <summary>
		/// Connect Timeout in seconds; 0, which every constructor without a timeout argument sets,
		/// leaves the clause out of the string.
		/// </summary>
		public int Timeout;
		
		public MsSqlDbString(string host, string db, string uid, string pwd)
		{
			this.Host = host;
			this.Database = db;
			this.UserId = uid;
			this.Password = pwd;
			this.Trusted = false;
			this.Timeout = 0;
		}
		
		public MsSqlDbString(string host, string db, string uid, string pwd, int timeout) : this(host, db, uid, pwd)
		{
			this.Timeout = timeout;
		}

		/// <summary>
		/// The password is set to empty so equality does not hit a null.
		/// </summary>
		public MsSqlDbString(string host, string db, string uid, bool trusted)
		{
			this.Host = host;
			this.Database = db;
			this.UserId = uid;
			this.Password = "";
			this.Trusted = trusted;
			this.Timeout = 0;
		}

		public MsSqlDbString(string host, string db, string uid, bool trusted, int timeout) : this(host, db, uid, trusted)
		{
			this.Timeout = timeout;
		}

		public override string ToString() 
		{
			string ConnectionString = "";
			// Trusted mode writes Trusted_Connection=Yes instead of Pwd. For example, Host db1,
			// Database Sales and UserId app give Server=db1; Database=Sales; Uid=app;
			// Trusted_Connection=Yes; and a Timeout of 30 then appends Connect Timeout=30;.
			if(this.Trusted)
			{
				ConnectionString =
					String.Format("Server={0}; Database={1}; Uid={2}; Trusted_Connection=Yes;", this.Host, this.Database, this.UserId);
			}
			else
			{
				ConnectionString =
					String.Format("Server={0}; Database={1}; Uid={2}; Pwd={3};", this.Host, this.Database, this.UserId, this.Password);
			}
			
			if(this.Timeout != 0)
			{
				ConnectionString += "Connect Timeout=" + this.Timeout + ";";
			}
			
			return ConnectionString;
		}

		public static implicit operator string(MsSqlDbString s) 
		{
			return s.ToString();
		}

		/// <summary>
		/// A null argument or one that is not an MsSqlDbString makes the unboxing cast throw, and
		/// the catch turns that into false.
		/// </summary>
		public override bool Equals(object o) 
		{
			try 
			{
				return (this == (MsSqlDbString)o);
			} 
			catch 
			{ 
				return false; 
			}
		}
		
		public override int GetHashCode() 
		{
			return this.Host.GetHashCode() + this.Database.GetHashCode() + this.UserId.GetHashCode() + this.Password.GetHashCode();
		}
		
		/// <summary>
		/// Uses string.Equals, so the comparison is ordinal and case-sensitive: db1 and DB1 differ.
		/// </summary>
		public static bool operator == (MsSqlDbString s1, MsSqlDbString s2) 
		{
			return (s1.Host.Equals(s2.Host) && s1.Database.Equals(s2.Database) && s1.UserId.Equals(s2.UserId) && s1.Password.Equals(s2.Password));
		}
		
		public static bool operator != (MsSqlDbString s1, MsSqlDbString s2) 
		{
			return (!s1.Host.Equals(s2.Host) || !s1.Database.Equals(s2.Database) || !s1.UserId.Equals(s2.UserId) || !s1.Password.Equals(s2.Password));
		}
	}
}
