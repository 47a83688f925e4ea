// Stand-in for System.Data.SqlClient: a named, typed parameter, handed to PostgreSQL as it is.
namespace System.Data.SqlClient
{
  public sealed class SqlParameter
  {
    public SqlParameter(string parameterName, SqlDbType dbType)
    {
      ParameterName = parameterName;
      SqlDbType = dbType;
    }

    public string ParameterName { get; set; }

    public SqlDbType SqlDbType { get; set; }

    public object Value { get; set; }
  }
}
