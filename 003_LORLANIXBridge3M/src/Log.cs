using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LORLANIX.Bridge3M
{
    public enum LogType
    {
        Normal,
        Warning,
        Error,
        Exception,
    }
    public static class Log
    {
        #region Constructor/Variables

        private static readonly object logLock = new object();
        private static string logFile = null;

        /// <summary>
        /// 34 columns is the 23-character timestamp, a space, the 9-character type and a space, so
        /// continuation lines align with the message.
        /// </summary>
        private static readonly string INDENT = new string(' ', 34);
        /// <summary>
        /// \r\n is listed first so that it splits as one line break, not two.
        /// </summary>
        private static readonly string[] LINE_DELIM = new string[] { "\r\n", "\r", "\n" };

        #endregion

        #region Log Methods

        /// <summary>
        /// Sets the log file to write to, replacing any existing file with that name.
        /// </summary>
        public static void Initialize(string fileName)
        {
            // Initialize may run only once, and a second call throws.
            if (logFile != null)
            {
                throw new InvalidOperationException("Log has already been initialized.");
            }

            lock (logLock)
            {
                // fileName needs a directory part, because CreateDirectory throws on the empty
                // name returned for a bare file name.
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                logFile = fileName;
                // Any log left from an earlier run is replaced.
                DeleteFile(fileName);
            }

            Normal($"3M Bridge Log File - Version {Helper.GetVersion()}");
        }		
		
		private static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                // Clears read-only first, because File.Delete throws on a read-only file.
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Keeps a maximum number of log files in a directory and deletes any log files in excess of
        /// that number.
        /// </summary>
        /// <param name="searchPattern">A pattern that matches the names of the log files to be managed.
        /// The search pattern should not be a regular expression.  For a list of wildcards, see
        /// the <see cref="System.IO.Directory.GetFiles(System.String, System.String)"/>.</param>
        /// <param name="keep">The number of old log files to keep.  Any excess log files will be deleted.
        /// The default value is 10. </param>
        public static void DeleteOldLogs(string searchPattern, int keep = 10)
        {
            CheckLogIsInitialized();

            var files = Directory.GetFiles(Path.GetDirectoryName(logFile), searchPattern).ToList();
            if (files.Count <= keep)
            {
                return;
            }

            // Deletes the first names in sorted order, which are the oldest only if names sort by
            // date. Example: 12 matches with keep 10 deletes the first 2.
            files.Sort();
            foreach (var file in files.Take(files.Count - keep).ToList())
            {
                DeleteFile(file);
            }
        }

        public static void LogProperties(string header, params (string Name, object Value)[] properties)
        {
            // Width is the longest name plus its colon, so values line up. Example: names Id and
            // Name give 5. An empty property list makes Max throw.
            var n = properties.Select(p => p.Name.Length).Max() + 1;
            var sb = new StringBuilder();
            sb.AppendLine(header);
            foreach ((string name, var value) in properties)
            {
                sb.AppendLine($"    {(name + ":").PadRight(n)} {value}");
            }

            Log.Normal(sb.ToString());
        }

        /// <summary>
        /// Writes the diagnostic message using the <see cref="Log"/> class.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public static void Normal(string message)
        {
            Write(LogType.Normal, message);
        }

        /// <summary>
        /// Writes a warning message using the <see cref="Log"/> class.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public static void Warning(string message)
        {
            Write(LogType.Warning, message);
        }

        /// <summary>
        /// Writes an error message using the <see cref="Log"/> class.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public static void Error(string message)
        {
            Write(LogType.Error, message);
        }

        /// <summary>
        /// Writes an exception message using the <see cref="Log"/> class.
        /// </summary>
        /// <param name="message">A message to write.</param>
        /// <param name="x">An exception that occurred that should be logged.</param>
        public static void Exception(string message, Exception x)
        {
            Write(LogType.Exception, FormatExceptionMessage(message, x));
        }

        private static void Write(LogType type, string message)
        {
            // The lock keeps appends from several threads from interleaving.
            lock (logLock)
            {
                CheckLogIsInitialized();
                File.AppendAllText(logFile, FormatMessage(type, message));
            }
        }

        private static void CheckLogIsInitialized()
        {
            if (logFile == null)
            {
                throw new ApplicationException("Log not initialized.");
            }
        }

        private static string FormatMessage(LogType type, string message)
        {
            // Padded to 9, the length of EXCEPTION, so messages start in one column.
            string logType = type.ToString().ToUpper().PadRight(9);

            message = IndentMessage(message);

            return $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {logType} {message}{Environment.NewLine}";
        }

        private static string IndentMessage(string message)
        {
            var lines = message.Split(LINE_DELIM, StringSplitOptions.None);
            message = string.Join(Environment.NewLine + INDENT, lines);

            return message;
        }

        #endregion

        #region Helpers

        private static string FormatExceptionMessage(string message, Exception x)
        {
            var sb = new StringBuilder();
            sb.AppendLine(message);

            var ex = x;
            // Walks the inner exception chain, writing each type, message and data in turn.
            while (ex != null)
            {
                sb.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
                LogExceptionData(sb, ex);

                ex = ex.InnerException;
                if (ex != null)
                {
                    sb.AppendLine();
                    sb.AppendLine("Inner Exception:");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Logged From:");
            var stack = Environment.StackTrace;
            // Drops the frames through the last line naming this logger class. When it is
            // absent, the whole stack is kept.
            var pos = stack.LastIndexOf(typeof(Log).FullName + ".", StringComparison.InvariantCultureIgnoreCase);
            if (pos > 0)
            {
                pos = stack.IndexOf(Environment.NewLine, pos, StringComparison.InvariantCulture);
                if (pos > 0)
                {
                    stack = stack.Substring(pos + Environment.NewLine.Length);
                }
            }

            sb.AppendLine(stack);

            return sb.ToString();
        }

        private static void LogExceptionData(StringBuilder sb, Exception ex)
        {
            if (!String.IsNullOrEmpty(ex.StackTrace))
            {
                sb.AppendLine("Stack Trace:");
                sb.AppendLine(ex.StackTrace);
            }

            foreach (System.Collections.DictionaryEntry d in ex.Data)
            {
                sb.AppendFormat("Data: {0} = {1}", d.Key, d.Value);
                sb.AppendLine();
            }

            if (!String.IsNullOrEmpty(ex.Source))
            {
                sb.AppendFormat("Source: {0}", ex.Source);
                sb.AppendLine();
            }

            if (!String.IsNullOrEmpty(ex.HelpLink))
            {
                sb.AppendFormat("Help Link: {0}", ex.HelpLink);
            }
        }

        #endregion
    }
}
