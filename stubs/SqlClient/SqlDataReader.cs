// Stand-in for System.Data.SqlClient: reads the rows of a PostgreSQL result by column name or
// index.
using Npgsql;

namespace System.Data.SqlClient
{
  public sealed class SqlDataReader : IDisposable
  {
    private readonly NpgsqlDataReader _inner;

    internal SqlDataReader(NpgsqlDataReader inner)
    {
      _inner = inner;
    }

    public object this[string name]
    {
      get { return _inner[name]; }
    }

    public object this[int i]
    {
      get { return _inner[i]; }
    }

    public bool Read()
    {
      return SqlException.Wrap(_inner.Read);
    }

    public int GetInt32(int i)
    {
      return _inner.GetInt32(i);
    }

    public void Dispose()
    {
      _inner.Dispose();
    }
  }
}
