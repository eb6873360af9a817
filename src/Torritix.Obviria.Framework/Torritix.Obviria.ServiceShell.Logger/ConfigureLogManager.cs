/*
 * Sets up where this service's log output goes. It builds appenders for the debugger, the service
 * and start-up log files, an XML activity history file, memory and the event log, and registers
 * them with LogManager under this assembly. A named logger can also be given its own file.
 * LogFileSetup loads the user settings store before building its appenders, because the activity
 * appender's size and count come from those settings. CustomLevel defines three activity levels,
 * and the activity log keeps only events in their range. LogExtension's Activity methods fill in
 * the event properties that the activity layout and BuildSource read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using ServiceCfg = Torritix.Obviria.ServiceShell.Configuration.ServiceCfg;
using UserCfg = Torritix.Obviria.UserSettings.Configuration;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Configures the Log manager
    /// </summary>
    public static class ConfigureLogManager
    {
        /// <summary>
        /// Setup writers to send output to debug and into file(s)
        /// </summary>
        public static void Default()
        {
            // Default runs the debugger setup first and then the file setup; each one passes its
            // own appender array to LogManager.Configure.
            DebugSetup();
            LogFileSetup();
        }

        /// <summary>
        /// Route log output to debugger target
        /// </summary>
        public static void DebugSetup()
        {
            // The declaring assembly is the key passed to LogManager.Configure here and in the
            // other setup methods, and GetAssembly returns the same value.
            var assembly = typeof(ConfigureLogManager).Assembly;
            LogManager.Configure(assembly, new LogAppender[]
            {
                new DebugAppender
                {
                    // The LevelRangeFilter below passes events from LogLevel.Debug up to
                    // LogLevel.Fatal to the debugger.
                    Layout = new SimpleLayout(),
                    FilterList =
                    {
                        new LevelRangeFilter {LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal}, 
                    }
                }
            });
        }


        /// <summary>
        /// Route log output to file
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "MaintainabilityChecker.DetectNpathNonConformance:OvercomplexMethod")]
        public static void LogFileSetup()
        {
            // When ADMX is configured, properties marked with ADMXSupportedAttribute are served
            // from a separate cached ADMX registry storage. All other settings use the normal
            // settings registry storage.
            if (UserCfg.AdmxHelper.IsADMXConfigured)
            {
                ConfigManager.Configure(typeof(UserCfg.Settings),
                                        new CacheProvider(UserCfg.SettingsStorage.SettingsRegistryStorage),
                                        true,
                                        new Dictionary<Type, ConfigProvider>
                                            {
                                                {
                                                    typeof(UserCfg.ADMXSupportedAttribute),
                                                    new CacheProvider(
                                                        UserCfg.SettingsStorage.ADMXSettingsRegistryStorage)
                                                }
                                            });
            }
            else
            {
                // Without ADMX, every setting comes from the normal settings registry storage
                // through one cache provider.
                ConfigManager.Configure(typeof(UserCfg.Settings),
                                        new CacheProvider(UserCfg.SettingsStorage.SettingsRegistryStorage),
                                        true);
            }

            // By now ConfigManager has been configured, so the UserCfg.ClientShellCfg values read
            // for the activity appender come from the storage chosen above.
            var assembly = typeof(ConfigureLogManager).Assembly;

            // Two rolling files are set up: the service log with the text pattern, and the
            // activity history with one XML element per event. The activity file's size setting is
            // in kilobytes and is turned into bytes with the kilobyte multiplier. It is written in
            // Encoding.Unicode (UTF-16). Its filter keeps only events from CustomLevel.Debug
            // (22000) to CustomLevel.Normal (28000), so a Diagnostic event at 25000 is kept. Each
            // Data entry becomes an element named by its key, so keys must be valid XML names or
            // XElement throws.
            LogManager.Configure(assembly, new LogAppender[]
                {
                    new RollingFileAppender
                    {
                        // The service log file size and count come from ServiceCfg, and
                        // MinimalLock is used as the locking model.
                        File         = FilePathUtility.ServiceLogPathName,
                        MaxFileSize  = ServiceCfg.LogFileMaxSize,
                        MaxFileCount = ServiceCfg.LogFileMaxCount,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout       = new PatternLayout(SERVICE_PATTERN)
                                                {
                                                    IgnoresException = false,
                                                },
                        FilterList   =
                        {
                            new LevelRangeFilter { LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal }, 
                        }
                    },
                    new RollingFileAppender
                    {
                        File                = FilePathUtility.ActivityLogPathName,
                        RollingStyle        = RollingFileAppender.RollingMode.Size,
                        MaxFileCount        = UserCfg.ClientShellCfg.HistoryLogFileCount,
                        MaxFileSize         = UserCfg.ClientShellCfg.HistoryLogFileSizeMaxKB * SizeExtension.Kilobytes.ToByteMultiplier(),
                        LockingModel        = new FileAppender.MinimalLock(),
                        Encoding            = Encoding.Unicode,
                        Layout              = new XmlLayout ( (loggingEvent) => new XElement
                                                                                (
                                                                                    "LogEntry",
                                                                                    new XElement("serviceVersion", LoggingEvent.ServiceVersion),
                                                                                    new XElement("appname", loggingEvent.Properties["ApplicationName"] ?? string.Empty),
                                                                                    new XElement("level", loggingEvent.Level),
                                                                                    new XElement("timestamp", loggingEvent.Timestamp),
                                                                                    new XElement("source", BuildSource(loggingEvent)),
                                                                                    new XElement("message", loggingEvent.Message.SanitizeString() ?? string.Empty),
                                                                                    new XElement("trace", string.Empty),
                                                                                    new XElement("data", ((ILogPropertyDictionary) loggingEvent.Properties["Data"])?.Select(item => new XElement(item.Key, item.Value)))
                                                                                ) )
                                                {
                                                    // Root is the LogEntries element that holds the
                                                    // LogEntry elements; its attributes carry a format
                                                    // version, an application name and
                                                    // Constants.Client.DCUVersion.
                                                    Root = new XElement("LogEntries",
                                                    new XAttribute("version", "1.0"),
                                                    new XAttribute("appname", "Torritix Command | Update"),
                                                    new XAttribute("appversion", Constants.Client.DCUVersion))
                                                },
                        FilterList          =
                        {
                            new LevelRangeFilter { LogLevelMin = CustomLevel.Debug, LogLevelMax = CustomLevel.Normal }, 
                        }
                    },
                });
        }

        /// <summary>
        /// Produces one text line per event: the timestamp (two-digit year, month, day, 24-hour
        /// time) in brackets, then "{logger-&gt;level}", then the sanitized message after a further
        /// pass with the tracked user names. For example, logger "Core" at level Info with message
        /// "started" gives "[timestamp] {Core-&gt;Info} started". If the event carries an
        /// exception, a newline and the sanitized exception text follow. The triple braces print a
        /// literal "{" before the logger name.
        /// </summary>
        private static readonly Func<LoggingEvent, string> SERVICE_PATTERN =
           (loggingEvent) => $"[{loggingEvent.Timestamp:yy-MM-dd HH:mm:ss}] " +
                             $"{{{loggingEvent.LoggerName.SanitizeString()}->{loggingEvent.Level}}} " +
                             $"{loggingEvent.Message.SanitizeString().ObfuscateUserName(ServiceCfg.UserNameTracking.UserNames)}" +
                             $"{(loggingEvent.ExceptionObject?.ToString()).InsertNewlineIfStringNotNullOrEmpty()}" +
                             $"{(loggingEvent.ExceptionObject?.ToString()).SanitizeString()}";

        /// <summary>
        /// Builds the activity entry's source text as "LoggerName.MemberName". For example,
        /// "Updater" and "Run" give "Updater.Run", and only a member name "Run" gives "Run". When
        /// both are null or empty, the result is an empty string.
        /// </summary>
        private static String BuildSource(LoggingEvent loggingEvent)
        {
            var sourceBuilder = new StringBuilder();
            // The logger name is sanitized, but the member name is appended as it is.
            if (!String.IsNullOrEmpty(loggingEvent.LoggerName))
            {
                sourceBuilder.Append(loggingEvent.LoggerName.SanitizeString());
            }

            // MemberName is the caller name that LogExtension.Activity stores; an `as` cast turns
            // a non-string value into null, which the next check skips.
            var memberName = loggingEvent.Properties["MemberName"] as String;
            if (!String.IsNullOrEmpty(memberName))
            {
                // The dot is added only between two parts, so it never appears at the start.
                if (sourceBuilder.Length > 0)
                {
                    sourceBuilder.Append('.');
                }

                sourceBuilder.Append(memberName);
            }
            return sourceBuilder.ToString();
        }

        /// <summary>
        /// Configure memory logging
        /// </summary>
        public static void MemoryLogSetup()
        {
            // Sends events from Debug to Fatal into memory as lines in the SERVICE_PATTERN format.
            var assembly = typeof(ConfigureLogManager).Assembly;
            LogManager.Configure(assembly, new LogAppender[]
                {
                    new MemoryAppender
                    {
                        Layout = new PatternLayout(SERVICE_PATTERN)
                        {
                            IgnoresException = false,
                        },
                        FilterList =
                        {
                            new LevelRangeFilter { LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal }, 
                        }
                    }
                });
        }

        /// <summary>
        /// Used to set up event log appender for critical events
        /// </summary>
        public static EventLogAppender EventLogSetUp()
        {
            // Only events matching LogLevel.Error pass this appender's filter. The appender is
            // returned so the caller keeps a reference to it after registration.
            var eventLogAppender = new EventLogAppender
            {
                Layout = new PatternLayout(SERVICE_PATTERN) { IgnoresException = false },
                FilterList = { new LevelMatchFilter { LogLevelToMatch = LogLevel.Error } }
            };

            var assembly = typeof(ConfigureLogManager).Assembly;
            LogManager.Configure(assembly, new LogAppender[] { eventLogAppender });

            return eventLogAppender;
        }

        /// <summary>
        /// Used to set up the service start log file for the early-on start up logging
        /// </summary>
        public static FileAppender ServiceStartLogFileSetup()
        {
            // Writes early start-up logging to its own rolling file. It uses the same size, count,
            // locking, pattern and level range as the service log, and the appender is returned to
            // the caller.
            var fileAppender = new RollingFileAppender
            {
                File = FilePathUtility.ServiceStartLogPathName,
                MaxFileSize = ServiceCfg.LogFileMaxSize,
                MaxFileCount = ServiceCfg.LogFileMaxCount,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout(SERVICE_PATTERN)
                {
                    IgnoresException = false,
                },
                FilterList =
                        {
                            new LevelRangeFilter { LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal }, 
                        }
            };

            var assembly = typeof(ConfigureLogManager).Assembly;
            LogManager.Configure(assembly, new LogAppender[]
                {
                    fileAppender
                });

            return fileAppender;
        }

        /// <summary>
        /// Route log output to file
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "MaintainabilityChecker.DetectNpathNonConformance:OvercomplexMethod")]
        public static void ICLogFileSetup(String repositoryName, String loggerName)
        {
            // This file appender is attached to the named logger in the given repository and is
            // not registered under this assembly like the others.
            var rollingFileAppender = new RollingFileAppender
            {
                File = FilePathUtility.ICDownloadLogPathName,
                MaxFileSize = ServiceCfg.LogFileMaxSize,
                MaxFileCount = ServiceCfg.LogFileMaxCount,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout(SERVICE_PATTERN)
                {
                    IgnoresException = false,
                },
                FilterList =
                {
                    new LevelRangeFilter { LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal },
                }
            };

            // Both repositoryName and loggerName go to LogManager.ConfigureNamedLogger unchanged;
            // this method does not check them.
            LogManager.ConfigureNamedLogger(repositoryName, loggerName, rollingFileAppender);
        }


        /// <summary>
        /// Get the assembly
        /// </summary>
        public static Assembly GetAssembly()
        {
            // This is the assembly the setup methods pass to LogManager.Configure.
            return typeof(ConfigureLogManager).Assembly;
        }

    }

    /// <summary>
    /// Custom log levels
    /// </summary>
    public static class CustomLevel
    {
        /// <summary>
        ///   Highest of the custom activity levels
        /// </summary>
        public static readonly LogLevel Normal = new LogLevel(28000, "Normal");
        /// <summary>
        ///   Less than NORMAL, greater than DEBUG
        /// </summary>
        public static readonly LogLevel Diagnostic = new LogLevel(25000, "Diagnostic");
        /// <summary>
        ///   Less than DIAGNOSTIC
        /// </summary>
        public static readonly LogLevel Debug = new LogLevel(22000, "Debug");
    }


    /// <summary>
    /// Extension methods for ILog
    /// </summary>
    public static class LogExtension
    {
        /// <summary>
        /// CallerMemberName makes the compiler supply the calling method's name, which later
        /// becomes part of the activity entry's source. The Normal level (28000) is inside the
        /// activity file's filter range.
        /// </summary>
        public static void ActivityNormal(this ILog log, String applicationName, Object message, LogPropertyDictionary data = null, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            log.Activity(applicationName, CustomLevel.Normal, message, null, memberName, data);
        }

        /// <summary>
        /// Logs at Diagnostic (25000), between Debug and Normal, so the activity file's filter
        /// keeps it.
        /// </summary>
        public static void ActivityDiagnostic(this ILog log, String applicationName, Object message, LogPropertyDictionary data = null, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            log.Activity(applicationName, CustomLevel.Diagnostic, message, null, memberName, data);
        }

        /// <summary>
        /// Logs at the custom Debug level (22000), the lowest level the activity file's filter
        /// accepts.
        /// </summary>
        [Obsolete("Use logging to Service.log instead")]
        public static void ActivityDebug(this ILog log, String applicationName, Object message, LogPropertyDictionary data = null, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            log.Activity(applicationName, CustomLevel.Debug, message, null, memberName, data);
        }

        /// <summary>
        /// The fixed message "Runtime Exception" is logged, and the exception's details go into the
        /// event properties rather than the event's exception field.
        /// </summary>
        [Obsolete("Use logging to Service.log instead")]
        public static void ActivityDebug(this ILog log, String applicationName, Exception exception, LogPropertyDictionary data = null, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            log.Activity(applicationName, CustomLevel.Debug, "Runtime Exception", exception, memberName, data);
        }

        /// <summary>
        /// Gathers the event properties and sends the event through ILogCustom.Custom. The direct
        /// cast means `log` must implement ILogCustom, or an InvalidCastException is thrown.
        /// </summary>
        private static void Activity(this ILog log, String applicationName, LogLevel logLevel, Object message, Exception exception, String memberName, LogPropertyDictionary data)
        {
            // ApplicationName is always set, even to null; the activity layout writes an empty
            // string for a null value.
            var logCustom = (ILogCustom)log;
            var propertyDictionary = new LogPropertyDictionary
            {
                { "ApplicationName", applicationName }
            };

            // Error, Type and Stack are added only when an exception is given, and Stack only when
            // its stack trace is not empty.
            if (exception != null)
            {
                propertyDictionary.Add("Error", exception.Message);
                propertyDictionary.Add("Type",  exception.GetType());
                
                if (!String.IsNullOrEmpty(exception.StackTrace))
                {
                    propertyDictionary.Add("Stack", exception.StackTrace);
                }
            }

            // An empty member name is still stored, but BuildSource leaves it out of the source
            // text.
            if (memberName != null)
            {
                propertyDictionary.Add("MemberName", memberName);
            }

            // Data is stored only when not null; the activity layout then writes one child element
            // per entry, and without it the data element stays empty.
            if (data != null)
            {
                propertyDictionary.Add("Data", data);
            }

            // The event's exception argument is null, so SERVICE_PATTERN adds no exception text
            // for these events; the logger's Name becomes LoggerName.
            logCustom.Custom(new LoggingEvent(logLevel, message, null, log.Name, propertyDictionary));
        }

    }
}
