using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Hands out loggers and configures the appenders they write to.
    /// Loggers of every assembly share the default repository (an assembly passed to Configure/RemoveAppender
    /// selects it); named repositories (GetNamedLogger/ConfigureNamedLogger) keep their own appenders apart.
    /// State is per AppDomain: each module domain configures its own logging.
    /// </summary>
    public static class LogManager
    {
        #region Fields

        private static readonly object _SyncRoot = new object();

        private static readonly LogRepository _DefaultRepository = new LogRepository();

        private static readonly Dictionary<string, LogRepository> _NamedRepositories =
            new Dictionary<string, LogRepository>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, Logger> _Loggers = new Dictionary<string, Logger>(StringComparer.Ordinal);

        private static volatile bool _IsExceptionEnabled = true;

        #endregion

        #region Properties

        /// <summary>
        /// True (default): a failure of an appender is reported on the standard error stream and the trace.
        /// False: such failures are ignored silently (set while the program shuts down).
        /// </summary>
        public static bool IsExceptionEnabled
        {
            get { return _IsExceptionEnabled; }
            set { _IsExceptionEnabled = value; }
        }

        #endregion

        #region Loggers

        /// <summary>
        /// Logger named after the type.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return GetLogger(_DefaultRepository, type.FullName);
        }

        /// <summary>
        /// Logger of the given name.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return GetLogger(_DefaultRepository, name ?? string.Empty);
        }

        /// <summary>
        /// Logger of a named repository: writes only to the appenders configured for that repository and logger.
        /// </summary>
        public static ILog GetNamedLogger(string repositoryName, string loggerName)
        {
            return GetLogger(GetNamedRepository(repositoryName), loggerName ?? string.Empty);
        }

        /// <summary>
        /// Writes through the custom logger when one is given, and always through the default logger.
        /// </summary>
        public static void CustomLog(ILog customLogger, ILog defaultLogger, Action<ILog> log)
        {
            if (log == null)
            {
                return;
            }

            if (customLogger != null && !ReferenceEquals(customLogger, defaultLogger))
            {
                log(customLogger);
            }

            if (defaultLogger != null)
            {
                log(defaultLogger);
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Adds the appenders to the repository of the assembly.
        /// </summary>
        public static void Configure(Assembly assembly, params LogAppender[] appenders)
        {
            var repository = GetRepository(assembly);
            foreach (var appender in appenders ?? new LogAppender[0])
            {
                repository.Add(null, appender);
            }
        }

        /// <summary>
        /// Adds the appenders to a logger of a named repository.
        /// </summary>
        public static void ConfigureNamedLogger(string repositoryName, string loggerName, params LogAppender[] appenders)
        {
            var repository = GetNamedRepository(repositoryName);
            foreach (var appender in appenders ?? new LogAppender[0])
            {
                repository.Add(loggerName, appender);
            }
        }

        /// <summary>
        /// Removes the appender from the repository of the assembly and closes it.
        /// </summary>
        public static void RemoveAppender(Assembly assembly, LogAppender appender)
        {
            if (appender != null && GetRepository(assembly).Remove(appender))
            {
                appender.Close();
            }
        }

        #endregion

        #region Internals

        internal static void ReportError(string message, Exception exception)
        {
            if (!_IsExceptionEnabled)
            {
                return;
            }

            try
            {
                var text = "Torritix.Obviria.Logger: " + message + (exception == null ? string.Empty : ": " + exception);
                Console.Error.WriteLine(text);
                System.Diagnostics.Trace.WriteLine(text);
            }
            catch (Exception)
            {
                // nothing left to report to
            }
        }

        private static LogRepository GetRepository(Assembly assembly)
        {
            return _DefaultRepository;
        }

        private static LogRepository GetNamedRepository(string repositoryName)
        {
            lock (_SyncRoot)
            {
                var name = repositoryName ?? string.Empty;
                if (!_NamedRepositories.TryGetValue(name, out var repository))
                {
                    repository = new LogRepository(name);
                    _NamedRepositories.Add(name, repository);
                }

                return repository;
            }
        }

        private static Logger GetLogger(LogRepository repository, string name)
        {
            lock (_SyncRoot)
            {
                var key = repository.Name + "\u0001" + name;
                if (!_Loggers.TryGetValue(key, out var logger))
                {
                    logger = new Logger(repository, name);
                    _Loggers.Add(key, logger);
                }

                return logger;
            }
        }

        #endregion
    }
}
