// Stand-in for System.Data.SqlClient (Microsoft SQL Server can't run here): a connection to the
// machine's PostgreSQL through Npgsql, which reads the tool's connection string as it is.
using System.Data;
using Npgsql;

namespace System.Data.SqlClient
{
  public sealed class SqlConnection : IDbConnection
  {
    internal readonly NpgsqlConnection Inner;

    public SqlConnection(string connectionString)
    {
      Inner = new NpgsqlConnection(connectionString);
    }

    public void Open()
    {
      SqlException.Wrap(() => { Inner.Open(); return 0; });
    }

    public void Dispose()
    {
      Inner.Dispose();
    }

    IDbCommand IDbConnection.CreateCommand()
    {
      return new SqlCommand(null, this);
    }

    string IDbConnection.ConnectionString
    {
      get { return Inner.ConnectionString; }
      set { Inner.ConnectionString = value; }
    }

    int IDbConnection.ConnectionTimeout
    {
      get { return Inner.ConnectionTimeout; }
    }

    string IDbConnection.Database
    {
      get { return Inner.Database; }
    }

    ConnectionState IDbConnection.State
    {
      get { return Inner.State; }
    }

    /// <summary>
    /// Returns Npgsql's own transaction object, where SqlClient gives a SqlTransaction.
    /// </summary>
    IDbTransaction IDbConnection.BeginTransaction()
    {
      return Inner.BeginTransaction();
    }

    IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il)
    {
      return Inner.BeginTransaction(il);
    }

    void IDbConnection.ChangeDatabase(string databaseName)
    {
      Inner.ChangeDatabase(databaseName);
    }

    void IDbConnection.Close()
    {
      Inner.Close();
    }
  }
}
