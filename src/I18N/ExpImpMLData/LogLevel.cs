/*
 * Logging levels, numbered High 0, Medium 1, Low 2.
 */
namespace Aras.Tools.I18N.ExpImpMLData
{
    internal enum LogLevel
    {
        High,
        Medium,
        Low
    }
}
