// Stand-in for System.Data.SqlClient: a PostgreSQL or connection error, as the tool catches it.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
  public sealed class SqlException : DbException
  {
    private SqlException(string message, Exception inner)
      : base(message, inner)
    {
    }

    internal static T Wrap<T>(Func<T> action)
    {
      try
      {
        return action();
      }
      catch (NpgsqlException ex)
      {
        throw new SqlException(ex.Message, ex);
      }
    }
  }
}
