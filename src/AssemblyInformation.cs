using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Aras.Tools
{
  internal class AssemblyInformation
  {
    private AssemblyInformation()
    {
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static string BuildNumber
    {
      get
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        // the next statement uses the Version property, not the FileVersion property!
        return executingAssembly.GetName().Version.Revision.ToString(CultureInfo.InvariantCulture);
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static string Copyright
    {
      get
      {
        AssemblyCopyrightAttribute copyright = GetAssemblyAttributeValue<AssemblyCopyrightAttribute>();
        return
          string.Format(
            CultureInfo.InvariantCulture, 
            copyright.Copyright, 
            System.DateTime.UtcNow.Year);
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static string Product
    {
      get
      {
        AssemblyProductAttribute product = GetAssemblyAttributeValue<AssemblyProductAttribute>();
        return product.Product;
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static string Title
    {
      get
      {
        AssemblyTitleAttribute title = GetAssemblyAttributeValue<AssemblyTitleAttribute>();
        return title.Title;
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private static T GetAssemblyAttributeValue<T>() where T : System.Attribute
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      // Inherited attributes are not searched (false); only the first match is used, and null is
      // returned when the assembly carries none.
      object[] attributes = executingAssembly.GetCustomAttributes(typeof(T), false);

      if (attributes.Length == 0)
      {
        return null;
      }

      return attributes[0] as T;
    }
  }
}
