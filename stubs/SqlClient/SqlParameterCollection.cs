// Stand-in for System.Data.SqlClient: the parameters of a SqlCommand, reached directly or as
// IDbCommand.Parameters.
using System.Collections;

namespace System.Data.SqlClient
{
  public sealed class SqlParameterCollection : ArrayList, IDataParameterCollection
  {
    public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
    {
      var parameter = new SqlParameter(parameterName, sqlDbType);
      Add(parameter);
      return parameter;
    }

    public bool Contains(string parameterName)
    {
      return IndexOf(parameterName) >= 0;
    }

    public int IndexOf(string parameterName)
    {
      for (int i = 0; i < Count; i++)
      {
        if (((SqlParameter)this[i]).ParameterName == parameterName)
        {
          return i;
        }
      }
      return -1;
    }

    public void RemoveAt(string parameterName)
    {
      RemoveAt(IndexOf(parameterName));
    }

    /// <summary>
    /// A name not in the list makes IndexOf return -1, so ArrayList throws
    /// ArgumentOutOfRangeException, where SqlClient throws IndexOutOfRangeException.
    /// </summary>
    object IDataParameterCollection.this[string parameterName]
    {
      get { return this[IndexOf(parameterName)]; }
      set { this[IndexOf(parameterName)] = value; }
    }
  }
}
