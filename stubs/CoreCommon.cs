// Stand-in for the host's logging library: writes each entry to the trace listeners.
using System.Diagnostics;

namespace Zensaro.Core.Common
{
    public enum Category
    {
        Exception
    }

    public enum Severity
    {
        High,
        Error
    }

    public static class Logger
    {
        public static void Write(string message, Category category, Severity severity)
        {
            Trace.WriteLine(string.Format("{0} {1}: {2}", severity, category, message));
        }
    }
}
