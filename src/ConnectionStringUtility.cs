/*
 * Turns connection-string text into a typed IDbString and picks a connection manager class for an
 * IDbString. ParseConnectionString splits on ';' and then on the first '=', matches lowercased
 * keys to fields, and infers the kind of database from provider, driver or dbq keys;
 * GetManager(string) chains parsing and manager selection.
 */
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using DralaLin.Data.Config;

namespace DralaLin.Data
{
  public class ConnectionStringUtility
  {
    /// <summary>
    /// Private so the class is used only through its static methods.
    /// </summary>
    private ConnectionStringUtility() { }

    /// <summary>
    /// Returns null when dbs is none of the listed types; Oracle strings get an OleDb manager.
    /// </summary>
    public static IConnectionManager GetManager(IDbString dbs)
    {
      if (dbs is AccessDbString)
        return new AccessConnectionManager((AccessDbString)dbs);
      if (dbs is OdbcDbString)
        return new OdbcConnectionManager(dbs);
      if (dbs is OleDbString)
        return new OleDbConnectionManager(dbs);
      if (dbs is OraDbString)
        return new OleDbConnectionManager(dbs);
      if (dbs is MsSqlDbString)
        return new SqlConnectionManager((MsSqlDbString)dbs);
      if (dbs is MySqlDbString)
        return new MySqlConnectionManager((MySqlDbString)dbs);
      return null;
    }

    public static IConnectionManager GetManager(string dbs)
    {
      return GetManager(ConnectionStringUtility.ParseConnectionString(dbs));
    }

    public static IDbString ParseConnectionString(string dbs)
    {
      // SQL is the result when no provider, driver or dbq key appears.
      ConnectionType type = ConnectionType.SQL;
      string provider = null;
      string driver = null;

      string dbfile = null;
      string datasource = null;
      string host = null;
      string database = null;
      string username = null;
      string password = null;

      if (dbs.EndsWith(";"))
        dbs = dbs.Substring(0, dbs.Length - 1);

      string[] tokens = dbs.Split(';');
      // Keys are applied in order, so a later type-setting key overrides an earlier one;
      // "Provider=...;Driver=..." ends as ODBC.
      foreach (string param in tokens)
      {
        // Only the first '=' splits, so a value may hold '=', e.g. "pwd=a=b".
        string[] pair = param.Split(new char[] { '=' }, 2);
        // Tokens with no '=', such as an empty piece, are ignored.
        if (pair.Length == 2)
        {
          switch(pair[0].Trim().ToLower())
          {
            case "server":
            case "host":
              host = pair[1].Trim();
              break;
            case "data source":
              datasource = pair[1].Trim();
              break;
            case "database":
            case "catalog":
            case "initial catalog":
              database = pair[1].Trim();
              break;
            case "user id":
            case "uid":
            case "username":
            case "user":
              username = pair[1].Trim();
              break;
            case "password":
            case "pwd":
            case "database password":
              password = pair[1].Trim();
              break;
            case "provider":
              provider = pair[1].Trim();
              // Any provider first means OleDb, then is narrowed;
              // "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=db.mdb" becomes Access with file
              // "db.mdb".
              type = ConnectionType.OleDb;
              if (provider.ToLower().IndexOf("microsoft.jet.oledb.4.0") > -1)
              {
                type = ConnectionType.Access;
                break;
              }
              if (provider.ToLower().IndexOf("mysqlprov") > -1)
              {
                type = ConnectionType.MySQL;
              }
              break;
            case "driver":
              // Braces are stripped, so "Driver={SQL Server}" stores "SQL Server".
              driver = pair[1].Replace("{","").Replace("}","").Trim();
              type = ConnectionType.ODBC;
              break;
            case "dbq":
              dbfile = pair[1].Trim();
              type = ConnectionType.Access;
              break;
            default:
              break;
          }
        }
      }
      // Data Source is the file for Access, the database for MySQL and the other OLE DB
      // providers, and the server otherwise.
      if (type == ConnectionType.Access)
        dbfile = dbfile ?? datasource;
      else if (type == ConnectionType.MySQL || type == ConnectionType.OleDb)
        database = database ?? datasource;
      else
        host = host ?? datasource;
      switch(type)
      {
        case ConnectionType.Access:
          // Access keeps username and password as well as the file.
          return new AccessDbString(dbfile,username,password);
        case ConnectionType.MySQL:
          return new MySqlDbString(host,database,username,password);
        case ConnectionType.ODBC:
          return new OdbcDbString(driver, host, database, username, password);
        case ConnectionType.OleDb:
          return new OleDbString(provider,host,database,username,password);
        case ConnectionType.Oracle:
          return new OraDbString(host,username,password);
        case ConnectionType.SQL:
          return new MsSqlDbString(host,database,username,password);
        default:
          return new MsSqlDbString(host,database,username,password);
      }
    }
  }
}
