using System;
using System.IO;
using System.Collections;

using DralaLin.Data;

namespace DralaLin.Data.Config
{
	/// <summary>
	/// A class that loads a DbConnectionList.
	/// </summary>
	public class MsSqlConnectionList
	{
		/// <summary>
		/// A DbConnectionList
		/// </summary>
		private DbConnectionList config;
		/// <summary>
		/// A list of connections
		/// </summary>
		private ArrayList namedconnections;
		
		/// <summary>
		/// Initializes a new instance of the MsSqlConnectionList class.
		/// </summary>
		/// <param name="configpath">
		/// The path to a connection config file.
		/// </param>
		public MsSqlConnectionList(string configpath)
		{
			this.Init(configpath);
		}
		
		/// <summary>
		/// Gets the loaded DbConnectionList.
		/// </summary>
		public DbConnectionList Connections
		{
			get
			{
				return this.config;
			}
		}
		
		/// <summary>
		/// Gets the SQL connecation string for the named connection.
		/// </summary>
		/// <param name="name">
		/// The name of the connection.
		/// </param>
		/// <returns>
		/// A SQL connection string/IDbString, or null if the
		/// named connection does not exist.
		/// </returns>
		public IDbString GetConnectionString(string name)
		{
			// Returns the first entry with this name. Names are compared case-sensitively, and a
			// later duplicate name is never reached.
			foreach(NamedConnection nc in this.namedconnections)
			{
				if(nc.Name.Equals(name) && nc.DatabaseString is MsSqlDbString)
				{
					return (MsSqlDbString)nc.DatabaseString;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets the DbConnectionManager for the named connection.
		/// </summary>
		/// <param name="name">
		/// The name of the connection.
		/// </param>
		/// <returns>
		/// A connection or null if the named connection
		/// does not exist in this DbConnectionList instance.
		/// </returns>
		public IConnectionManager GetConnection(string name)
		{
			// Each call builds a new manager with its own connection, so the caller owns it and
			// should dispose of it.
			foreach(NamedConnection nc in this.namedconnections)
			{
				if(nc.Name.Equals(name) && nc.DatabaseString is MsSqlDbString)
				{
					return new SqlConnectionManager((MsSqlDbString)nc.DatabaseString);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Reads the whole file into memory and then parses it. A missing file throws here instead
		/// of leaving an empty list.
		/// </summary>
		private void Init(string configpath)
		{
			if(File.Exists(configpath))
			{
				string doc = string.Empty;
				using(StreamReader sr = new StreamReader(configpath))
				{
					doc = sr.ReadToEnd();
					sr.Close();
				}
				this.LoadList(doc);
			}
			else
			{
				throw new Exception(
					string.Format("Config file '{0}' does not exist.", configpath)
					);
			}
		}
		
		private void LoadList(string xml)
		{
			DbConnectionListSerializer serializer = new DbConnectionListSerializer();
			this.config = serializer.Deserialize(xml);
			
			this.namedconnections = new ArrayList();
			for(int i = 0; i < this.config.NamedConnections.DbConnections.Length; ++i)
			{
				DbConnection dbc = this.config.NamedConnections.DbConnections[i];
				ConnectionInfo coninfo = null;
				// First match wins, so a duplicate ConnectionInfo name shadows any later one.
				foreach(ConnectionInfo ci in this.config.Connections.ConnectionInfos)
				{
					if(ci.Name.Equals(dbc.ConnectionName))
					{
						coninfo = ci;
						break;
					}
				}
				// Names that point to no ConnectionInfo, or to a non-Sql type, are dropped
				// silently. Looking them up later returns null.
				if(coninfo != null)
				{
					if(coninfo.Type == ConnectionType.SQL)
					{
						MsSqlDbString mssqldbstring;
						// With Trusted set, the password is ignored and the connection string asks
						// for integrated security.
						if(coninfo.UserId.Trusted)
						{
							mssqldbstring = new MsSqlDbString(
								coninfo.Host, coninfo.Database, coninfo.UserId.Text, coninfo.UserId.Trusted
								);
						}
						else
						{
							mssqldbstring = new MsSqlDbString(
								coninfo.Host, coninfo.Database, coninfo.UserId.Text, coninfo.Password
								);
						}
						
						NamedConnection nc = new NamedConnection(dbc.Name, mssqldbstring);
						this.namedconnections.Add(nc);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// An implementation of a Named Connection.
	/// </summary>
	internal class NamedConnection
	{
		IDbString dbs;
		string name;
		
		/// <summary>
		/// Initializes a new instance of the NamedConnection class.
		/// </summary>
		/// <param name="name">
		/// The name of the connection.
		/// </param>
		/// <param name="dbs">
		/// The IDbString for the connection.
		/// </param>
		public NamedConnection(string name, IDbString dbs)
		{
			this.name = name;
			this.dbs = dbs;
		}
		
		/// <summary>
		/// Gets the IDbString for the connection.
		/// </summary>
		public IDbString DatabaseString
		{
			get
			{
				return this.dbs;
			}
		}
		
		/// <summary>
		/// Gets the name of the connection.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}
	}
}
