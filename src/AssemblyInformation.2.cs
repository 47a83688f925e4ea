using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Linq.Expressions;
using System.Globalization;
using System;

namespace Aras.Tools
{
    internal class AssemblyInformation
    {
        private AssemblyInformation() { }        

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static string BuildNumber
        {
            get
            {
                System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                return executingAssembly.GetName().Version.Revision.ToString(CultureInfo.InvariantCulture);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static string Copyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright = GetAssemblyAttributeValue<AssemblyCopyrightAttribute>();
                // A "{0}" in the attribute text is replaced by the current UTC year, so "(c) {0}"
                // in 2000 gives "(c) 2000"; text without a placeholder comes back unchanged.
                return string.Format(CultureInfo.InvariantCulture, copyright.Copyright, DateTime.UtcNow.Year);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static string Product
        {
            get
            {
                AssemblyProductAttribute prod = GetAssemblyAttributeValue<AssemblyProductAttribute>();
                return prod.Product;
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
        private static T GetAssemblyAttributeValue<T>() where T : Attribute
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            object[] assemblyAttributes = executingAssembly.GetCustomAttributes(typeof(T), false);

            // T is constrained to a reference type, so default here is null, and callers receive
            // null when the assembly lacks the attribute.
            if (assemblyAttributes.Length == 0) return default;

            return assemblyAttributes[0] as T;
        }
    }
}
