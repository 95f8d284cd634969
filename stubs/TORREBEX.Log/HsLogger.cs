// Stand-in for the maker's TORREBEX.Log logging library, which is not served anywhere. It keeps
// only the members that the update manager calls and writes plain text lines to a log file.
using System;
using System.IO;

namespace TORREBEX.Log
{
    public enum HSLogType
    {
        LocalTxt
    }

    public enum HSLogLevel
    {
        All,
        Info,
        Warn,
        Error
    }

    public interface IHsLogger
    {
        void SetLogDir(string logDir);
        void SetIoLogLevel(HSLogLevel level, bool echoToConsole);
        void LogInfo(string message, string method);
        void LogWarn(string message, string method);
        void LogError(string message, string method);
        void LogException(Exception ex, string method, HSLogLevel level);
    }

    /// <summary>
    /// Writes "time level method message" lines to &lt;log folder&gt;\yyyyMMdd.log. The log folder is
    /// the program's folder until SetLogDir names another; levels below the one set by
    /// SetIoLogLevel are left out.
    /// </summary>
    public class HsLogger : IHsLogger
    {
        private readonly object _sync = new object();
        private string _logDir = AppDomain.CurrentDomain.BaseDirectory;
        private HSLogLevel _level = HSLogLevel.All;
        private bool _echoToConsole;

        /// <summary>Only HSLogType.LocalTxt, a text file, is kept.</summary>
        public HsLogger(HSLogType logType)
        {
        }

        public void SetLogDir(string logDir)
        {
            _logDir = logDir;
        }

        public void SetIoLogLevel(HSLogLevel level, bool echoToConsole)
        {
            _level = level;
            _echoToConsole = echoToConsole;
        }

        public void LogInfo(string message, string method)
        {
            Write(HSLogLevel.Info, message, method);
        }

        public void LogWarn(string message, string method)
        {
            Write(HSLogLevel.Warn, message, method);
        }

        public void LogError(string message, string method)
        {
            Write(HSLogLevel.Error, message, method);
        }

        public void LogException(Exception ex, string method, HSLogLevel level)
        {
            Write(level, ex.ToString(), method);
        }

        private void Write(HSLogLevel level, string message, string method)
        {
            if (level < _level) return;
            DateTime now = DateTime.Now;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", now, level, method, message);
            lock (_sync)
            {
                Directory.CreateDirectory(_logDir);
                File.AppendAllText(Path.Combine(_logDir, now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                if (_echoToConsole) Console.WriteLine(line);
            }
        }
    }
}
