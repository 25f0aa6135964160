// Stand-in for the logging framework of BrariVan!, which is not part of this source.
namespace BrariVan.Utility.Common.Logging
{
    #region Directives

    using System;
    using System.IO;
    #endregion

    public class LoggingConfiguration
    {
        #region Constructors

        public LoggingConfiguration(string logFile)
        {
            _logFile = logFile;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The log file; a relative path is taken from the program's folder.
        /// </summary>
        public string LogFile
        {
            get { return _logFile; }
        }

        #endregion

        #region Private Fields

        private readonly string _logFile;
        #endregion
    }

    /// <summary>
    /// Writes each line to standard error and, once initialized with a log file, to that file.
    /// </summary>
    public static class Log
    {
        #region Methods

        public static void Initialize(LoggingConfiguration configuration)
        {
            if (!string.IsNullOrEmpty(configuration.LogFile))
            {
                _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configuration.LogFile);
            }
        }

        internal static void Write(string line)
        {
            lock (_lock)
            {
                Console.Error.WriteLine(line);
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, line + Environment.NewLine);
                }
            }
        }

        #endregion

        #region Private Fields

        private static readonly object _lock = new object();
        private static string _logFile;
        #endregion
    }
}
