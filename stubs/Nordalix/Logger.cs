// Stand-in for the maker's logging library (Nordalix.Logger). A small replacement: each entry is
// written with its level and logger name to Trace and appended to a log file.
namespace Nordalix.Logger
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public interface ILogger
    {
        void Log(string message);

        void LogWarning(string message);

        void LogError(string message);
    }

    public interface ILoggerFactory
    {
        ILogger CreateLogger(string name, string application);
    }

    /// <summary>
    /// Creates loggers that write to "&lt;application&gt;.log" in the factory's folder.
    /// </summary>
    public class LoggerFactory : ILoggerFactory
    {
        private readonly string _directory;

        public LoggerFactory(string directory)
        {
            _directory = directory;
        }

        public ILogger CreateLogger(string name, string application)
        {
            return new FileLogger(name, Path.Combine(_directory, application + ".log"));
        }
    }

    internal class FileLogger : ILogger
    {
        private static readonly object FileLock = new object();
        private readonly string _name;
        private readonly string _path;

        public FileLogger(string name, string path)
        {
            _name = name;
            _path = path;
        }

        public void Log(string message)
        {
            Write("INFO", message);
        }

        public void LogWarning(string message)
        {
            Write("WARNING", message);
        }

        public void LogError(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, _name, message);
            Trace.WriteLine(entry);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.AppendAllText(_path, entry + Environment.NewLine);
            }
        }
    }

    public static class LoggerHelper
    {
        private static bool _hooked;

        /// <summary>
        /// Logs exceptions that nothing catches in this app domain, once however often it is called.
        /// </summary>
        public static void HookDomainUnhandledExceptionLogging()
        {
            if (_hooked)
            {
                return;
            }
            _hooked = true;
            ILogger logger = new FileLogger("Unhandled", Path.Combine(Path.GetTempPath(), "Nordalix.log"));
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => logger.LogError("Unhandled exception: " + e.ExceptionObject);
        }
    }
}

namespace Nordalix.Logger.Extensions
{
    using System;

    public static class LoggerExtensions
    {
        public static void LogException(this ILogger logger, Exception exception, string message)
        {
            logger.LogError(message + Environment.NewLine + exception);
        }
    }
}
