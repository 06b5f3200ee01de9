/*
 * Reads an XML config file of named database connections and hands out typed connection strings or
 * connection managers by name, and also defines an ODBC implementation of a connection manager.
 * The SqlConnectionList constructor reads the file, deserializes it with
 * DbConnectionListSerializer, then joins each named entry to its connection details and stores the
 * resulting NamedConnection objects, which both lookup methods scan. OdbcConnectionManager keeps
 * one Command that the Execute and AddParameter methods reuse and that the ResetCommand overloads
 * replace.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;

namespace DralaLin.Data.Config
{
  /// <summary>
  ///   Class which controls connection list from the config file.
  /// </summary>
  public class SqlConnectionList
  {
    #region Private Members
    /// <summary>
    /// Deserialized config as read from the file, exposed unchanged through Connections.
    /// </summary>
    private DbConnectionList config;
    /// <summary>
    /// NamedConnection objects in the order of the config's DbConnections, leaving out any whose
    /// connection name matched no ConnectionInfo.
    /// </summary>
    private ArrayList namedconnections;
    #endregion

    #region Constructors
    /// <summary>
    /// Default public constructor.
    /// </summary>
    /// <param name="configpath">Path to the XML configuration file.</param>
    public SqlConnectionList(string configpath)
    {
      // All reading and joining happen here, so both lookups work as soon as construction returns,
      // and a missing file throws from the constructor.
      Init(configpath);
    }
    #endregion
    
    #region Public Methods
    public DbConnectionList Connections
    {
      get { return config; }
    }

    /// <summary>
    /// Linear scan with case-sensitive Equals, so the first entry with the name wins; the casts
    /// return the same stored object, and null comes back when no name matches or the string is
    /// none of the six types.
    /// </summary>
    public IDbString GetConnectionString(string name)
    {
      foreach (NamedConnection nc in namedconnections)
      {
        if (nc.Name.Equals(name))
        {
          if (nc.DatabaseString is MsSqlDbString)
            return ((MsSqlDbString)nc.DatabaseString);
          if (nc.DatabaseString is MySqlDbString)
            return ((MySqlDbString)nc.DatabaseString);
          if (nc.DatabaseString is AccessDbString)
            return ((AccessDbString)nc.DatabaseString);
          if (nc.DatabaseString is OleDbString)
            return ((OleDbString)nc.DatabaseString);
          if (nc.DatabaseString is OraDbString)
            return ((OraDbString)nc.DatabaseString);
          if (nc.DatabaseString is OdbcDbString)
            return ((OdbcDbString)nc.DatabaseString);
        }
      }
      return null;
    }

    /// <summary>
    /// Same first-match lookup, but a new manager is built on every call, so callers never share
    /// one; OleDb, Oracle and ODBC entries pass the IDbString through uncast.
    /// </summary>
    public IConnectionManager GetConnection(string name)
    {
      foreach (NamedConnection nc in namedconnections)
      {
        if (nc.Name.Equals(name))
        {
          if (nc.DatabaseString is MsSqlDbString)
            return new SqlConnectionManager((MsSqlDbString)nc.DatabaseString);
          if (nc.DatabaseString is MySqlDbString)
            return new MySqlConnectionManager((MySqlDbString)nc.DatabaseString);
          if (nc.DatabaseString is AccessDbString)
            return new AccessConnectionManager((AccessDbString)nc.DatabaseString);
          if (nc.DatabaseString is OleDbString)
            return new OleDbConnectionManager(nc.DatabaseString);
          if (nc.DatabaseString is OraDbString)
            return new OleDbConnectionManager(nc.DatabaseString);
          if (nc.DatabaseString is OdbcDbString)
            return new OdbcConnectionManager(nc.DatabaseString);
        }
      }
      return null;
    }
    #endregion

    #region Private Methods
    private void Init(string configpath)
    {
      // Checked up front so a missing path raises an Exception naming that path instead of a
      // reader error.
      if (File.Exists(configpath))
      {
        string xml = string.Empty;
        using (StreamReader reader = new StreamReader(configpath))
        {
          xml = reader.ReadToEnd();
          reader.Close();
        }
        LoadList(xml);
      }
      else
      {
        throw (new Exception(string.Format("Config file '{0}' does not exist.", configpath)));
      }
    }

    /// <summary>
    /// For each DbConnection the first ConnectionInfo with the same Name is chosen; for example, a
    /// DbConnection whose ConnectionName is "main" joined to a ConnectionInfo "main" of Type SQL
    /// with Trusted set yields an MsSqlDbString built with the trusted flag and no password.
    /// </summary>
    private void LoadList(string xml)
    {
      DbConnectionListSerializer ds = new DbConnectionListSerializer();
      config = ds.Deserialize(xml);
      namedconnections = new ArrayList();
      for(int i=0; i < config.NamedConnections.DbConnections.Length; i++)
      {
        DbConnection dbc = config.NamedConnections.DbConnections[i];
        ConnectionInfo chosen = null;
        foreach(ConnectionInfo ci in config.Connections.ConnectionInfos)
        {
          if (ci.Name.Equals(dbc.ConnectionName))
          {
            chosen = ci;
            break;
          }
        }
        // A DbConnection pointing at no ConnectionInfo is skipped without error, so later lookups
        // of its name return null.
        if (chosen == null) continue;
        // Fallback value that stays in place when Type matches none of the cases below.
        IDbString connectionstring = new OleDbString(chosen.Provider,chosen.Host,chosen.Database, chosen.UserId.Text, chosen.Password);
        switch (chosen.Type)
        {
          case ConnectionType.SQL :
            // Trusted logins use the overload taking the flag, so the configured password is not
            // passed.
            if (chosen.UserId.Trusted)
              connectionstring = new MsSqlDbString(chosen.Host,chosen.Database, chosen.UserId.Text, chosen.UserId.Trusted);
            else
              connectionstring = new MsSqlDbString(chosen.Host,chosen.Database, chosen.UserId.Text, chosen.Password);
            break;
          case ConnectionType.MySQL :
            connectionstring = new MySqlDbString(chosen.Host,chosen.Database, chosen.UserId.Text, chosen.Password);
            break;
          case ConnectionType.Access :
            // Access needs only the Database value, used as the file.
            connectionstring = new AccessDbString(chosen.Database);
            break;
          case ConnectionType.OleDb :
            connectionstring = new OleDbString(chosen.Provider,chosen.Host,chosen.Database, chosen.UserId.Text, chosen.Password);
            break;
          case ConnectionType.Oracle :
            // The Oracle string is built from Host and credentials; Database is not used.
            connectionstring = new OraDbString(chosen.Host,chosen.UserId.Text,chosen.Password);
            break;
          case ConnectionType.ODBC :
            connectionstring = new OdbcDbString(chosen.Driver,chosen.Host,chosen.Database, chosen.UserId.Text, chosen.Password);
            break;
        }
        // Keyed by the DbConnection's own Name, not the ConnectionInfo's, so several names can
        // share one set of connection details.
        NamedConnection c = new NamedConnection(dbc.Name, connectionstring);
        namedconnections.Add(c);
      }
    }
    #endregion
  }
}
namespace DralaLin.Data
{
  using System;
  using System.IO;
  using System.Data;
  using System.Collections;
  using DralaLin.Data.Config;
  using System.Data.Odbc;

  /// <summary>
  /// Summary description for OdbcConnectionManager.
  /// </summary>
  public class OdbcConnectionManager : AbstractConnectionManager
  {
    #region Constructors

    /// <summary>
    /// Default constructor for OdbcConnectionManager
    /// </summary>
    /// <param name="connectionString">String indicating the database to connect to</param>
    public OdbcConnectionManager(string connectionString)
    {
      // The parsed form becomes ConnectionString, while the connection itself opens with the raw
      // text as given.
      ConnectionString = OdbcDbString.Parse(connectionString);
      Connection = new System.Data.Odbc.OdbcConnection(connectionString);
    }

    /// <summary>
    /// Default constructor for OdbcConnectionManager
    /// </summary>
    /// <param name="dbs">IDbString object which has the connection string</param>
    public OdbcConnectionManager(IDbString dbs)
    {
      ConnectionString = dbs;
      // The IDbString's ToString output is the text handed to OdbcConnection.
      Connection = new System.Data.Odbc.OdbcConnection(ConnectionString.ToString());
    }

    /// <summary>
    /// Default constructor for OdbcConnectionManager
    /// </summary>
    /// <param name="dbs">IDbString object which has the connection string</param>
    /// <param name="timeout">How long before the command times out.</param>
    public OdbcConnectionManager(IDbString dbs, int timeout) : this(dbs)
    {
      // Timeout is copied onto the command by the Execute methods and ResetCommand.
      Timeout = timeout;
    }
    #endregion

    #region Manager Methods
    /// <summary>
    /// Replaces the manager's Connection with dbcon, then builds a fresh command on it; dbcon must
    /// be an OdbcConnection or the cast below fails.
    /// </summary>
    protected override IDataAdapter  GetAdapter(string sql, IDbConnection dbcon)
    {
      Connection = dbcon;
      ResetCommand(sql);
      return new OdbcDataAdapter((OdbcCommand)Command);
    }

    protected IDataAdapter GetAdapter(string sql, CommandType type)
    {
      ResetCommand(sql, type);
      return new OdbcDataAdapter((OdbcCommand)Command);
    }

    protected internal IDbDataParameter GetParameter(string name, object val)
    {
      return(new OdbcParameter(name, val));
    }
    #endregion

    #region IConnectionManager Members

    /// <summary>
    /// Reader is dealt with and the connection checked before the command is touched; the existing
    /// Command is reused, so parameters added earlier stay attached and must be added before this
    /// call.
    /// </summary>
    public override int ExecuteNonQuery(string sql, CommandType type)
    {
      this.KillReader();
      this.CheckConnection();

      if (Command == null) Command = Connection.CreateCommand();
      if (Transaction != null) Command.Transaction = Transaction;
      Command.CommandText = sql;
      Command.CommandType = type;
      Command.CommandTimeout = Timeout;
      return Command.ExecuteNonQuery();
    }

    public override IDataReader ExecuteReader(string sql, CommandType type)
    {
      this.KillReader();
      this.CheckConnection();

      if (Command == null) Command = Connection.CreateCommand();
      if (Transaction != null) Command.Transaction = Transaction;
      Command.CommandText = sql;
      Command.CommandType = type;
      Command.CommandTimeout = Timeout;
      // Kept in Reader so the next call's KillReader can act on it.
      Reader = Command.ExecuteReader();
      return Reader;
    }

    public override void AddParameter(string name, object val)
    {
      if (Command == null) Command = Connection.CreateCommand();
      // A null argument is stored as DBNull.Value so it is sent as a database NULL.
      if (val == null) val = System.DBNull.Value;
      Command.Parameters.Add(GetParameter(name, val));
    }

    public override void AddOutputParameter(string name, System.Data.SqlDbType type)
    {
      if (Command == null) Command = Connection.CreateCommand();
      IDbDataParameter param = GetParameter(name, System.DBNull.Value);
      param.Direction = System.Data.ParameterDirection.ReturnValue;
      Command.Parameters.Add(param);
    }

    public override void ResetCommand()
    {
      // A new command drops the text and parameters of the previous one.
      Command = Connection.CreateCommand();
    }

    protected void ResetCommand(string sql)
    {
      ResetCommand(sql, CommandType.Text);
    }

    protected void ResetCommand(string sql, CommandType type)
    {
      ResetCommand();
      Command.CommandText = sql;
      Command.CommandType = type;
      Command.CommandTimeout = Timeout;
      // Assigned even when Transaction is null, unlike the Execute methods, which only set it when
      // present.
      Command.Transaction = Transaction;
    }

    /// <summary>
    /// Get the schema for a specific table in the database.
    /// This method should be used only to get Schema-based information.
    /// </summary>
    /// <param name="table">Name of the table in the database to retrieve information about.</param>
    /// <returns>DataTable named after the table, with its columns and key and no rows.</returns>
    public override DataTable FillSchema(string table)
    {
      DataTable dt = new DataTable(table);
      // Built on the current connection; SchemaType.Source fills columns and key information but
      // no rows.
      OdbcDataAdapter adapter = GetAdapter("select * from " + table, Connection) as OdbcDataAdapter;
      adapter.FillSchema(dt, SchemaType.Source);
      return dt;
    }
    #endregion
    #region ICloneable Members

    public override object Clone()
    {
      // The copy shares this object's IDbString but gets its own connection, with the same
      // Timeout.
      return new OdbcConnectionManager(this.ConnectionString, Timeout);
    }

    #endregion
  }
}
