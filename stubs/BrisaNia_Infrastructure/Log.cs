// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
// Logging: one text file per program in LogManager.LogDirectory (the program sets its log folder at start; the temp folder until then).
using System.IO;
using System.Reflection;

namespace System
{
    public interface ILog
    {
        void Debug(string format, params object[] args);
        void Error(Exception exception);
        void Error(Exception exception, string format, params object[] args);
        void Fatal(string format, params object[] args);
    }

    /// <summary>
    /// A named logger and, through its static members, the program's default log.
    /// Static and instance members differ in their parameters, so in a class with a property <c>Log</c> of this type
    /// <c>Log.Error(exception)</c> goes to the property and <c>Log.Error("text")</c> to the static member.
    /// </summary>
    public class Log : ILog
    {
        private readonly string _name;

        public Log(string name)
        {
            _name = name;
        }

        public static void Debug(string format, params object[] args)
        {
            LogManager.Write("DEBUG", null, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            LogManager.Write("ERROR", null, format, args);
        }

        public void Error(Exception exception)
        {
            LogManager.Write("ERROR", _name, exception.ToString(), null);
        }

        public void Error(Exception exception, string format, params object[] args)
        {
            LogManager.Write("ERROR", _name, format, args);
            LogManager.Write("ERROR", _name, exception.ToString(), null);
        }

        public void Fatal(string format, params object[] args)
        {
            LogManager.Write("FATAL", _name, format, args);
        }

        void ILog.Debug(string format, params object[] args)
        {
            LogManager.Write("DEBUG", _name, format, args);
        }
    }

    public static class LogManager
    {
        private static readonly object Lock = new object();

        /// <summary>The folder of the log file; the temp folder when not set.</summary>
        public static string LogDirectory { get; set; }

        public static string LogFile => Path.Combine(LogDirectory ?? Path.GetTempPath(),
            (Assembly.GetEntryAssembly()?.GetName().Name ?? "BrisaNia") + ".log");

        public static ILog GetLogger(string name)
        {
            return new Log(name);
        }

        internal static void Write(string level, string name, string format, object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Threading.Thread.CurrentThread.ManagedThreadId}] {level} {name}{(name == null ? "" : ": ")}{message}{Environment.NewLine}";
            lock (Lock)
            {
                var file = LogFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // shared, so that two of the program's processes can append to the same file
                using (var writer = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    writer.Write(line);
                }
            }
        }
    }
}
