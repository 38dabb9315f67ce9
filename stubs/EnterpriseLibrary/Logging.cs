// Stand-in for Enterprise Library logging (Microsoft.Practices.EnterpriseLibrary.Logging), which
// NuGet does not serve. It has only the members DRAVEZA and DIBCOM call. Logger.Write writes each
// entry (time, severity, categories, message, extended properties) as one line through
// System.Diagnostics.Trace, so the running program's config (its trace listeners) decides where the
// log goes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public string Message { get; set; }
        public TraceEventType Severity { get; set; } = TraceEventType.Information;
        public ICollection<string> Categories { get; set; } = new List<string>();
        public int Priority { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; } = new Dictionary<string, object>();
    }

    public class LogWriter
    {
        public void Write(LogEntry entry)
        {
            string line = string.Format("{0:o} {1} [{2}] {3}", DateTime.Now, entry.Severity,
                                        string.Join(", ", entry.Categories), entry.Message);
            if (entry.ExtendedProperties != null && entry.ExtendedProperties.Count > 0)
            {
                line += " {" + string.Join(", ", entry.ExtendedProperties.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            Trace.WriteLine(line);
            Trace.Flush();
        }
    }

    public class LogWriterFactory
    {
        public LogWriterFactory(IConfigurationSource configurationSource)
        {
        }

        public LogWriter Create()
        {
            return new LogWriter();
        }
    }

    public static class Logger
    {
        private static LogWriter writer = new LogWriter();

        /// <summary>
        /// Installs the process-wide writer; the callers pass false for throwIfSet, which replaces
        /// any writer already set.
        /// </summary>
        public static void SetLogWriter(LogWriter logWriter, bool throwIfSet)
        {
            writer = logWriter;
        }

        public static void Write(LogEntry entry)
        {
            writer.Write(entry);
        }
    }
}
