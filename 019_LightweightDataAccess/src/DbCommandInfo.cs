/*
 * Pairs a DbCommand with its connection info and offers provider-neutral parameter adding and
 * execution. The constructor picks an AddWithValue call for the connection's client type, since
 * DbParameterCollection has none, and every Execute method runs the command's own call through
 * DetectLostDbmsLink inside FromHandledExceptions. Disposing releases only the command.
 */
using FLib;
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using Npgsql;
using NLog;

namespace LightweightDataAccess {
  public class DbCommandInfo: IDisposable {
    public readonly DbConnectionInfo ConnectionInfo;
    public readonly DbCommand Command;
    private readonly Func<string, object, DbParameter> addWithValue;
    private static Logger LOG = LogManager.GetCurrentClassLogger();
    public bool TempTable;

    public DbCommandInfo(DbConnectionInfo connectionInfo, DbCommand command) {
      this.ConnectionInfo = connectionInfo;
      this.Command = command;
      // Each lambda casts the captured command on every call, so a command that does not match
      // DbClient throws InvalidCastException only when a parameter is added.
      switch(connectionInfo.DbClient) {
        case eDbClient.Odbc:
          this.addWithValue = (name, value) => ((OdbcCommand) (object) command).Parameters.AddWithValue(name, value);
          break;
        case eDbClient.OleDb:
          this.addWithValue = (name, value) => ((OleDbCommand) (object) command).Parameters.AddWithValue(name, value);
          break;
        case eDbClient.SqlClient:
          this.addWithValue = (name, value) => ((SqlCommand) (object) command).Parameters.AddWithValue(name, value);
          break;
        case eDbClient.Npgsql:
          this.addWithValue = (name, value) => ((NpgsqlCommand) (object) command).Parameters.AddWithValue(name, value);
          break;
      }
    }

    public EServerType ServerType => this.ConnectionInfo.ServerType;

    public string CommandText {
      get => this.Command.CommandText;
      set => this.Command.CommandText = value;
    }

    public DbParameterCollection Parameters => this.Command.Parameters;

    /// <summary>
    /// Returns the provider's new parameter, already added to Command.Parameters.
    /// </summary>
    public DbParameter AddParameter(string name, object value) =>
      this.addWithValue(name, value);
    /// <summary>
    /// Removes every parameter, including ones added through AddParameter.
    /// </summary>
    public void ClearParameters() => this.Command.Parameters.Clear();

    /// <summary>
    /// Passes Str.Empty as FromHandledExceptions' second argument, the same in all four Execute
    /// methods.
    /// </summary>
    public int ExecuteNonQuery() => DataExtensions.FromHandledExceptions(
      () => DataExtensions.DetectLostDbmsLink(this.Command, c => c.ExecuteNonQuery()), Str.Empty);

    public DbDataReader ExecuteReader() => DataExtensions.FromHandledExceptions(
      () => DataExtensions.DetectLostDbmsLink(this.Command, c => c.ExecuteReader()), Str.Empty);

    /// <summary>
    /// Passes commandBehavior unchanged to DbCommand.ExecuteReader.
    /// </summary>
    public DbDataReader ExecuteReader(CommandBehavior commandBehavior) =>
      DataExtensions.FromHandledExceptions(
        () => DataExtensions.DetectLostDbmsLink(this.Command, c => c.ExecuteReader(commandBehavior)), Str.Empty);

    public object ExecuteScalar() =>
      DataExtensions.FromHandledExceptions(() => DataExtensions.DetectLostDbmsLink(this.Command, c => c.ExecuteScalar()), Str.Empty);

    public void Dispose() => this.Command.Dispose();
  }
}
