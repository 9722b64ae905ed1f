using System.Globalization;

namespace Calvirel.BrabeLor.Utils
{
    /// <summary>
    /// Writes the library's warnings and errors to System.Diagnostics.Trace.
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// Writes a warning: a format with its values, or a message followed by an exception.
        /// </summary>
        public static void Warning(string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceWarning(Format(format, args));
        }

        /// <summary>
        /// Writes an error: a format with its values, or a message followed by an exception.
        /// </summary>
        public static void Error(string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceError(Format(format, args));
        }

        /// <summary>
        /// Fills the format's {0}.. with the values; a message with no place for them has them appended.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            if (format.Contains("{0"))
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            return format + " " + string.Join(" ", args);
        }
    }
}
