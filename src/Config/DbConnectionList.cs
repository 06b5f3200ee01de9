/*
 * Classes that mirror the connection config XML for XmlSerializer. The root DbConnectionList holds
 * two lists: NamedConnections, whose DbConnection entries give an alias (Name) and point at a
 * server entry by ConnectionName, and Connections, whose ConnectionInfo entries carry host,
 * database, login and provider settings under their own Name. MsSqlConnectionList reads the file,
 * matches each DbConnection.ConnectionName to a ConnectionInfo.Name and builds a connection string
 * from the match.
 */
using System;
using System.Xml.Serialization;

using DralaLin.Data;

namespace DralaLin.Data.Config
{
	[XmlRootAttribute(ElementName="DbConnectionList", IsNullable=false)]
	public class DbConnectionList
	{
		private NamedConnections element_namedconnections;
		
		[XmlElementAttribute("NamedConnections", Type=typeof(NamedConnections), IsNullable=false)]
		public NamedConnections NamedConnections
		{
			get
			{
				return this.element_namedconnections;
			}
			set
			{
				this.element_namedconnections = value;
			}
		}
		
		private Connections element_connections;
		
		[XmlElementAttribute("Connections", Type=typeof(Connections), IsNullable=false)]
		public Connections Connections
		{
			get
			{
				return this.element_connections;
			}
			set
			{
				this.element_connections = value;
			}
		}
	}
	
	public class NamedConnections
	{
		private DbConnection[] element_dbconnection;
		
		/// <summary>
		/// Because the array carries XmlElement rather than XmlArray, each DbConnection element
		/// sits directly inside the NamedConnections element, with no wrapper element around the
		/// list.
		/// </summary>
		[XmlElementAttribute("DbConnection", Type=typeof(DbConnection), IsNullable=false)]
		public DbConnection[] DbConnections
		{
			get
			{
				return this.element_dbconnection;
			}
			set
			{
				this.element_dbconnection = value;
			}
		}
	}
	
	public class DbConnection
	{
		private string attribute_name;
		
		[XmlAttributeAttribute("Name", DataType="string")]
		public string Name
		{
			get
			{
				return this.attribute_name;
			}
			set
			{
				this.attribute_name = value;
			}
		}
		
		private string attribute_connectionname;
		
		/// <summary>
		/// Must equal the Name of a ConnectionInfo in Connections; MsSqlConnectionList takes the
		/// first match in array order and skips this entry when none matches.
		/// </summary>
		[XmlAttributeAttribute("ConnectionName", DataType="string")]
		public string ConnectionName
		{
			get
			{
				return this.attribute_connectionname;
			}
			set
			{
				this.attribute_connectionname = value;
			}
		}
	}
	
	public class Connections
	{
		private ConnectionInfo[] element_connectioninfo;
		
		/// <summary>
		/// As with DbConnections, each ConnectionInfo element appears directly inside Connections;
		/// the array order is the search order used when a ConnectionName is resolved.
		/// </summary>
		[XmlElementAttribute("ConnectionInfo", Type=typeof(ConnectionInfo), IsNullable=false)]
		public ConnectionInfo[] ConnectionInfos
		{
			get
			{
				return this.element_connectioninfo;
			}
			set
			{
				this.element_connectioninfo = value;
			}
		}
	}
	
	public class ConnectionInfo
	{
		private string element_host;
		
		[XmlElementAttribute("Host", Type=typeof(string), IsNullable=false)]
		public string Host
		{
			get
			{
				return this.element_host;
			}
			set
			{
				this.element_host = value;
			}
		}
		
		private string element_database;
		
		[XmlElementAttribute("Database", Type=typeof(string), IsNullable=false)]
		public string Database
		{
			get
			{
				return this.element_database;
			}
			set
			{
				this.element_database = value;
			}
		}
		
		private UserId element_userid;
		
		/// <summary>
		/// Login name plus the Trusted flag; MsSqlConnectionList builds a trusted-connection string
		/// when Trusted is true and then ignores Password.
		/// </summary>
		[XmlElementAttribute("UserId", Type=typeof(UserId), IsNullable=false)]
		public UserId UserId
		{
			get
			{
				return this.element_userid;
			}
			set
			{
				this.element_userid = value;
			}
		}
		
		private string element_password;
		
		/// <summary>
		/// Read by MsSqlConnectionList only for entries whose UserId is not Trusted.
		/// </summary>
		[XmlElementAttribute("Password", Type=typeof(string), IsNullable=false)]
		public string Password
		{
			get
			{
				return this.element_password;
			}
			set
			{
				this.element_password = value;
			}
		}
		
		private string element_provider;
		
		[XmlElementAttribute("Provider", Type=typeof(string), IsNullable=false)]
		public string Provider
		{
			get
			{
				return this.element_provider;
			}
			set
			{
				this.element_provider = value;
			}
		}
		
		private string element_driver;
		
		[XmlElementAttribute("Driver", Type=typeof(string), IsNullable=false)]
		public string Driver
		{
			get
			{
				return this.element_driver;
			}
			set
			{
				this.element_driver = value;
			}
		}
		
		private ConnectionType attribute_type;
		
		/// <summary>
		/// Written as an XML attribute holding the enum member name; MsSqlConnectionList loads only
		/// entries of type ConnectionType.SQL and drops the rest.
		/// </summary>
		[XmlAttributeAttribute("Type")]
		public ConnectionType Type
		{
			get
			{
				return this.attribute_type;
			}
			set
			{
				this.attribute_type = value;
			}
		}
		
		private string attribute_name;
		
		[XmlAttributeAttribute("Name", DataType="string")]
		public string Name
		{
			get
			{
				return this.attribute_name;
			}
			set
			{
				this.attribute_name = value;
			}
		}
	}
	
	/// <summary>
	/// Maps an element whose text is the login name and whose Trusted attribute is an XML boolean,
	/// so both true and 1 read as true.
	/// </summary>
	public class UserId
	{
		private string text;
		private bool attribute_trusted;
		
		[XmlAttributeAttribute("Trusted", DataType="boolean")]
		public bool Trusted
		{
			get
			{
				return this.attribute_trusted;
			}
			set
			{
				this.attribute_trusted = value;
			}
		}
		
		[XmlTextAttribute(DataType="string")]
		public string Text 
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}
	}
}
