// Stand-in for System.Data.SqlClient: runs the tool's T-SQL on PostgreSQL through Npgsql. The
// statement is taken as PostgreSQL reads it: [name] quoting is dropped and LIKE ignores case, as
// under SQL Server's default collation; string literals stay as they are. @name parameters pass
// through to Npgsql, which binds them by name.
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
  public sealed class SqlCommand : IDbCommand
  {
    private static readonly Regex TSqlTokens = new Regex(
      @"'(?:[^']|'')*'|\[((?:[^\]]|\]\])*)\]|\bLIKE\b",
      RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly SqlParameterCollection _parameters = new SqlParameterCollection();
    private SqlConnection _connection;

    public SqlCommand(string cmdText, SqlConnection connection)
    {
      CommandText = cmdText;
      _connection = connection;
    }

    public string CommandText { get; set; }

    public SqlParameterCollection Parameters
    {
      get { return _parameters; }
    }

    public SqlDataReader ExecuteReader()
    {
      return SqlException.Wrap(() => new SqlDataReader(CreateNpgsqlCommand().ExecuteReader()));
    }

    public int ExecuteNonQuery()
    {
      using (NpgsqlCommand command = CreateNpgsqlCommand())
      {
        return SqlException.Wrap(command.ExecuteNonQuery);
      }
    }

    public void Dispose()
    {
    }

    internal static string ToPostgreSql(string tsql)
    {
      return TSqlTokens.Replace(tsql, match =>
      {
        switch (match.Value[0])
        {
          case '\'':
            return match.Value;
          case '[':
            return match.Groups[1].Value.Replace("]]", "]");
          default:
            return "ILIKE";
        }
      });
    }

    private NpgsqlCommand CreateNpgsqlCommand()
    {
      var command = new NpgsqlCommand(ToPostgreSql(CommandText), _connection.Inner);
      foreach (SqlParameter parameter in _parameters)
      {
        var npgsqlParameter = new NpgsqlParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value);
        switch (parameter.SqlDbType)
        {
          case SqlDbType.Char:
          case SqlDbType.NChar:
          case SqlDbType.VarChar:
          case SqlDbType.NVarChar:
            // SQL Server converts a value to the parameter's character type, so 1 is sent as '1'.
            npgsqlParameter.NpgsqlDbType = NpgsqlDbType.Text;
            if (parameter.Value != null && parameter.Value != DBNull.Value)
            {
              npgsqlParameter.Value = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
            }
            break;
        }
        command.Parameters.Add(npgsqlParameter);
      }
      return command;
    }

    #region IDbCommand, as LanguageImport uses it

    IDataParameterCollection IDbCommand.Parameters
    {
      get { return _parameters; }
    }

    IDbConnection IDbCommand.Connection
    {
      get { return _connection; }
      set { _connection = (SqlConnection)value; }
    }

    /// <summary>
    /// Starts at 0 and is never passed to Npgsql, whereas SqlClient's command starts at 30 seconds
    /// and applies the timeout.
    /// </summary>
    int IDbCommand.CommandTimeout { get; set; }

    CommandType IDbCommand.CommandType { get; set; }

    IDbTransaction IDbCommand.Transaction { get; set; }

    UpdateRowSource IDbCommand.UpdatedRowSource { get; set; }

    /// <summary>
    /// Throws NotSupportedException, where SqlClient tries to cancel the running command.
    /// </summary>
    void IDbCommand.Cancel()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Throws, where SqlClient returns a new SqlParameter.
    /// </summary>
    IDbDataParameter IDbCommand.CreateParameter()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Through IDbCommand, both ExecuteReader forms and ExecuteScalar throw here, where SqlClient
    /// runs the command.
    /// </summary>
    IDataReader IDbCommand.ExecuteReader()
    {
      throw new NotSupportedException();
    }

    IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior)
    {
      throw new NotSupportedException();
    }

    object IDbCommand.ExecuteScalar()
    {
      throw new NotSupportedException();
    }

    void IDbCommand.Prepare()
    {
    }

    #endregion
  }
}
