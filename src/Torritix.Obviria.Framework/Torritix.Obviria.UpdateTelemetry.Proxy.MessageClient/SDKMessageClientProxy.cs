/*
 * Reaches configuration, proxy, log-setting and queue-client types inside a DLL that is loaded at
 * runtime from beside the application, using reflection instead of a compile-time reference.
 * MessageClientConfiguration's static constructor loads the assembly. The other classes' static
 * constructors read MessageClientConfiguration.MessageClientAssembly, which forces that load to
 * happen first. Each wrapper creates or receives one underlying object and passes every property
 * get, set or method call to it through PropertyInfo, MethodInfo or EventInfo values cached once
 * per type. Nested settings reach the configuration through the Original values passed by the
 * UserProxy and _sdkLogConfig setters, and GetInstance then hands the configuration's Original to
 * the underlying client factory.
 */
using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    #region Class MessageClientConfiguration

    public sealed class MessageClientConfiguration
    {
        /// <summary>
        /// Runtime type that each instance of this wrapper creates and forwards to. All the
        /// PropertyInfo fields below are looked up on it once, in the static constructor.
        /// </summary>
        private static readonly Type _OriginalType;

        private static readonly PropertyInfo _WebSvcEndPointPropertyInfo;

        private static readonly PropertyInfo _SecretKeyPropertyInfo;

        private static readonly PropertyInfo _ApiKeyPropertyInfo;

        private static readonly PropertyInfo _TimeoutPropertyInfo;

        private static readonly PropertyInfo _IsValidConfigurationPropertyInfo;

        private static readonly PropertyInfo _UserProxyPropertyInfo;

        private static readonly PropertyInfo _ApplicationVersionPropertyInfo;

        private static readonly PropertyInfo _SDKLogConfigVersionPropertyInfo;

        private static readonly PropertyInfo _SDKFolderPath;

        /// <summary>
        /// Resolved against the application base directory, not the current working directory, when
        /// the assembly is loaded.
        /// </summary>
        private const string PLATINUM_MESSAGE_CLIENT_DLL = "Torritix.Pla.P1.MessageClient.dll";

        /// <summary>
        /// Read by the other wrappers' static constructors. Reading it runs this class's static
        /// constructor first, so the assembly is loaded before any of them looks up a type.
        /// </summary>
        public static Assembly MessageClientAssembly { get; private set; }

        /// <summary>
        /// Underlying configuration object. Every forwarding property reads and writes its state,
        /// except the two cached wrappers below.
        /// </summary>
        private readonly object _Original;

        /// <summary>
        /// Cache of the last wrapper assigned. The getter returns this cache rather than reading
        /// the value back from _Original, so a proxy set directly on Original is not seen here.
        /// </summary>
        private ProxySettings userProxy;

        private SDKLogs _SDKLogConfig;

        public object Original
        {
            get
            {
                return _Original;
            }
        }

        public string WebSvcEndPoint
        {
            get
            {
                // Each getter casts or unboxes the reflected value, so the underlying property
                // must have exactly the cast type.
                return (string)_WebSvcEndPointPropertyInfo.GetValue(_Original);
            }
            set
            {
                _WebSvcEndPointPropertyInfo.SetValue(_Original, value);
            }
        }

        public string SecretKey
        {
            get
            {
                return (string)_SecretKeyPropertyInfo.GetValue(_Original);
            }
            set
            {
                _SecretKeyPropertyInfo.SetValue(_Original, value);
            }
        }

        public string ApiKey
        {
            get
            {
                return (string)_ApiKeyPropertyInfo.GetValue(_Original);
            }
            set
            {
                _ApiKeyPropertyInfo.SetValue(_Original, value);
            }
        }

        public int Timeout
        {
            get
            {
                // Unboxing requires the underlying Timeout to be a boxed int; any other numeric
                // type throws InvalidCastException.
                return (int)_TimeoutPropertyInfo.GetValue(_Original);
            }
            set
            {
                _TimeoutPropertyInfo.SetValue(_Original, value);
            }
        }

        public bool IsValidConfiguration
        {
            get
            {
                return (bool)_IsValidConfigurationPropertyInfo.GetValue(_Original);
            }
        }

        public ProxySettings UserProxy
        {
            get
            {
                return userProxy;
            }
            set
            {
                userProxy = value;
                // Passes the wrapped object, not the wrapper, because the underlying property
                // expects its own proxy type. The null-conditional lets assigning null clear the
                // underlying proxy as well.
                _UserProxyPropertyInfo.SetValue(_Original, value?.Original);
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return (string)_ApplicationVersionPropertyInfo.GetValue(_Original);
            }
            set
            {
                _ApplicationVersionPropertyInfo.SetValue(_Original, value);
            }
        }

        public SDKLogs _sdkLogConfig
        {
            get
            {
                return _SDKLogConfig;
            }
            set
            {
                _SDKLogConfig = value;
                // Forwards the wrapped log settings object to the underlying property named
                // SDKLogConfig, so the underlying configuration receives its own type.
                _SDKLogConfigVersionPropertyInfo.SetValue(_Original, value.Original);
            }
        }

        public string FolderPath
        {
            get
            {
                return (string)_SDKFolderPath.GetValue(_Original);
            }
            set
            {
                _SDKFolderPath.SetValue(_Original, value);
            }
        }

        static MessageClientConfiguration()
        {
            // If the file is missing or cannot be loaded, the failure surfaces as
            // TypeInitializationException. The type then stays unusable for the rest of the
            // AppDomain, and so do the wrappers whose static constructors depend on it.
            MessageClientAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PLATINUM_MESSAGE_CLIENT_DLL));

            // GetType and GetProperty return null for unknown names instead of throwing. A renamed
            // type therefore fails here with NullReferenceException, while a renamed property
            // fails only when that property is first used.
            _OriginalType = MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.MessageClientConfiguration");

            _WebSvcEndPointPropertyInfo = _OriginalType.GetProperty("WebSvcEndPoint");
            _SecretKeyPropertyInfo = _OriginalType.GetProperty("SecretKey");
            _ApiKeyPropertyInfo = _OriginalType.GetProperty("ApiKey");
            _TimeoutPropertyInfo = _OriginalType.GetProperty("Timeout");
            _IsValidConfigurationPropertyInfo = _OriginalType.GetProperty("IsValidConfiguration");
            _UserProxyPropertyInfo = _OriginalType.GetProperty("UserProxy");
            _ApplicationVersionPropertyInfo = _OriginalType.GetProperty("ApplicationVersion");
            _SDKLogConfigVersionPropertyInfo = _OriginalType.GetProperty("SDKLogConfig");
            _SDKFolderPath = _OriginalType.GetProperty("FolderPath");
        }

        public MessageClientConfiguration()
        {
            // Requires a public parameterless constructor on the underlying type. Each wrapper
            // instance gets a fresh underlying configuration.
            _Original = Activator.CreateInstance(_OriginalType);
        }
    }

    #endregion

    #region Class ProxySettings

    /// <summary>
    /// Same forwarding pattern, applied to proxy settings. Its Original is the object that
    /// MessageClientConfiguration.UserProxy passes to the underlying configuration.
    /// </summary>
    public sealed class ProxySettings
    {
        private static readonly Type _OriginalType;

        private static readonly PropertyInfo _ProxyUriPropertyInfo;

        private static readonly PropertyInfo _UsernamePropertyInfo;

        private static readonly PropertyInfo _PasswordPropertyInfo;

        private static readonly PropertyInfo _DomainPropertyInfo;

        private static readonly PropertyInfo _ProxyPropertyInfo;

        private readonly object _Original;

        public object Original
        {
            get
            {
                return _Original;
            }
        }

        public Uri ProxyUri
        {
            get
            {
                return (Uri)_ProxyUriPropertyInfo.GetValue(_Original);
            }
            set
            {
                _ProxyUriPropertyInfo.SetValue(_Original, value);
            }
        }

        public string Username
        {
            get
            {
                return (string)_UsernamePropertyInfo.GetValue(_Original);
            }
            set
            {
                _UsernamePropertyInfo.SetValue(_Original, value);
            }
        }

        public string Password
        {
            get
            {
                return (string)_PasswordPropertyInfo.GetValue(_Original);
            }
            set
            {
                _PasswordPropertyInfo.SetValue(_Original, value);
            }
        }

        public string Domain
        {
            get
            {
                return (string)_DomainPropertyInfo.GetValue(_Original);
            }
            set
            {
                _DomainPropertyInfo.SetValue(_Original, value);
            }
        }

        public System.Net.IWebProxy Proxy
        {
            get
            {
                return (System.Net.IWebProxy)_ProxyPropertyInfo.GetValue(_Original);
            }
            set
            {
                _ProxyPropertyInfo.SetValue(_Original, value);
            }
        }

        static ProxySettings()
        {
            // Reading MessageClientAssembly runs MessageClientConfiguration's static constructor
            // if it has not run yet, so the assembly is present before this lookup.
            _OriginalType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettings");
            _ProxyUriPropertyInfo = _OriginalType.GetProperty("ProxyUri");
            _UsernamePropertyInfo = _OriginalType.GetProperty("Username");
            _PasswordPropertyInfo = _OriginalType.GetProperty("Password");
            _DomainPropertyInfo = _OriginalType.GetProperty("Domain");
            _ProxyPropertyInfo = _OriginalType.GetProperty("Proxy");
        }

        public ProxySettings()
        {
            _Original = Activator.CreateInstance(_OriginalType);
        }
    }

    #endregion

    #region Class QueueMessageClient

    /// <summary>
    /// Wraps an object returned by the underlying GetInstance and forwards its calls. It also
    /// re-raises the underlying exception event using the local argument and handler types.
    /// </summary>
    public sealed class QueueMessageClient : IDisposable
    {
        private static readonly Type _OriginalType;

        private static readonly MethodInfo _GetInstanceMethodInfo;

        private static readonly EventInfo _ExceptionEventEventInfo;

        private static readonly MethodInfo _ScheduleStartMethodInfo;

        private static readonly MethodInfo _LogEventAsyncMethodInfo;

        private static readonly MethodInfo _HeartbeatAsyncMethodInfo;

        private static readonly MethodInfo _OneTimePingAsyncMethodInfo;

        private static readonly MethodInfo _ScheduleStopMethodInfo;

        private static readonly MethodInfo _ClearMethodInfo;

        private static readonly MethodInfo _DisposeMethodInfo;

        /// <summary>
        /// Compiled once per wrapper in the constructor. The same delegate instance is used for
        /// both attach and detach, because removing a different instance would leave the first one
        /// attached.
        /// </summary>
        private readonly Delegate _OriginalExceptionDelegate;

        private readonly object _Original;

        /// <summary>
        /// Serialises changes to the local event together with attaching and detaching the
        /// underlying handler. Without it, two concurrent first subscribers could both see null and
        /// attach twice.
        /// </summary>
        private readonly object _ExceptionEventAccessSync = new object();

        /// <summary>
        /// These three fields hold values from the most recent non-null LogEventAsync response.
        /// They start as false and empty and are written and logged only there.
        /// </summary>
        private bool _TelemetrySendStatus;

        private string _TelemetryEUID = string.Empty;

        private string _TelemetrySentType = string.Empty;

        private static readonly ILog _Logger;

        public object Original
        {
            get
            {
                return _Original;
            }
        }

        private event ExceptionEventHandler _ExceptionEvent;

        public event ExceptionEventHandler ExceptionEvent
        {
            add
            {
                lock (_ExceptionEventAccessSync)
                {
                    // Attaches to the underlying event only for the first local subscriber. For
                    // example, three adds attach the underlying handler once.
                    if (_ExceptionEvent == null)
                    {
                        _ExceptionEventEventInfo.AddEventHandler(_Original, _OriginalExceptionDelegate);
                    }

                    _ExceptionEvent += value;
                }
            }
            remove
            {
                lock (_ExceptionEventAccessSync)
                {
                    _ExceptionEvent -= value;

                    // Detaches once the last local subscriber has gone, so the underlying object
                    // stops calling back into this wrapper.
                    if (_ExceptionEvent == null)
                    {
                        _ExceptionEventEventInfo.RemoveEventHandler(_Original, _OriginalExceptionDelegate);
                    }
                }
            }
        }

        static QueueMessageClient()
        {
            _Logger = LogManager.GetLogger(typeof(QueueMessageClient));
            _OriginalType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.QueueMessageClient");

            _GetInstanceMethodInfo = _OriginalType.GetMethod("GetInstance");
            _ExceptionEventEventInfo = _OriginalType.GetEvent("ExceptionEvent");
            _ScheduleStartMethodInfo = _OriginalType.GetMethod("ScheduleStart");
            // The explicit parameter types select this overload. GetMethod by name alone throws
            // AmbiguousMatchException when more than one overload exists, which applies to the
            // other lookups here.
            _LogEventAsyncMethodInfo = _OriginalType.GetMethod("LogEventAsync", new Type[] { typeof(string), typeof(List<KeyValuePair<string, string>>) });
            _HeartbeatAsyncMethodInfo = _OriginalType.GetMethod("HeartbeatAsync");
            _OneTimePingAsyncMethodInfo = _OriginalType.GetMethod("OneTimePingAsync");
            _ScheduleStopMethodInfo = _OriginalType.GetMethod("ScheduleStop");
            _ClearMethodInfo = _OriginalType.GetMethod("Clear");
            _DisposeMethodInfo = _OriginalType.GetMethod("Dispose");
        }

        public QueueMessageClient(object original)
        {
            // The underlying handler and argument types are known only at runtime, so an
            // expression tree is built with their exact signature. It amounts to (object sender,
            // underlying args) => this.Original_Exception(sender, new local
            // ExceptionReachedEventArgs(args)).
            Type ExceptionReachedEventArgsType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.Exceptions.ExceptionReachedEventArgs");

            Type ExceptionEventHandlerType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.QueueMessageClient+ExceptionEventHandler");

            // Private method resolved by name. If Original_Exception is renamed, callback becomes
            // null and the Expression.Call below throws.
            MethodInfo callback = typeof(QueueMessageClient).GetMethod("Original_Exception", BindingFlags.NonPublic | BindingFlags.Instance);

            // The local constructor takes object, so the underlying argument value can be passed
            // to it without knowing its type at compile time.
            ConstructorInfo ctorReal = typeof(Exceptions.ExceptionReachedEventArgs).GetConstructor(new Type[] { typeof(object) });

            System.Linq.Expressions.ParameterExpression sender = System.Linq.Expressions.Expression.Parameter(typeof(object), "sender");
            System.Linq.Expressions.ParameterExpression sourcee = System.Linq.Expressions.Expression.Parameter(ExceptionReachedEventArgsType, "sourcee");

            // Expression.Constant(this) captures this wrapper, so while the handler is attached
            // the underlying object keeps this instance reachable.
            _OriginalExceptionDelegate = System.Linq.Expressions.Expression.Lambda(ExceptionEventHandlerType, System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Constant(this), callback, sender, System.Linq.Expressions.Expression.New(ctorReal, sourcee)), sender, sourcee).Compile();
            _Original = original;
        }

        public void ScheduleStart()
        {
            try
            {
                // Any exception from the reflected call, including a TargetInvocationException
                // that wraps the underlying method's own error, is caught and discarded. This call
                // therefore returns normally whatever happens.
                _ScheduleStartMethodInfo.Invoke(_Original, new object[0]);
            }
            catch (Exception)
            { }
        }

        public Task LogEventAsync(string eventTag, List<KeyValuePair<string, string>> message)
        {
            // The returned task's result type comes from the loaded assembly, so Result and its
            // members are read by reflection below.
            Task task = (Task)_LogEventAsyncMethodInfo.Invoke(_Original, new object[] { eventTag, message });
            _Logger.Info("Triggering the current telemetry event with eventTag=" + eventTag);
            //Wait for the task to return a response from telemetry api before returning the control.
            task.Wait();
            // Result is read after Wait has returned, so it does not block. If the task faulted,
            // Wait would already have thrown AggregateException.
            object result = task.GetType().GetProperty("Result").GetValue(task);
            if (result != null)
            {
                _TelemetryEUID = (string)result.GetType().GetProperty("EUID").GetValue(result);
                _TelemetrySendStatus = (bool)result.GetType().GetProperty("Success").GetValue(result);
                // ToString is used because SentType's type is not known here; the string is what
                // gets logged.
                _TelemetrySentType = result.GetType().GetProperty("SentType").GetValue(result).ToString();
                _Logger.Info(string.Format("Telemetry Event Triggered for '{0}' : EUID = '{1}',Status = {2},Type = '{3}'", eventTag, _TelemetryEUID, _TelemetrySendStatus, _TelemetrySentType));
            }
            else
            {
                _Logger.Debug(string.Format("Got a null response from telemtry with result= {0}", result ?? "null"));
            }
            // The task returned has already completed, so awaiting it continues immediately. The
            // caller therefore blocks for the whole send inside this method.
            return task;
        }

        public Task HeartbeatAsync()
        {
            // Unlike LogEventAsync, the task is returned without waiting. An error thrown before
            // the underlying method returns a task arrives wrapped in TargetInvocationException.
            return (Task)_HeartbeatAsyncMethodInfo.Invoke(_Original, new object[0]);
        }

        public Task OneTimePingAsync()
        {
            return (Task)_OneTimePingAsyncMethodInfo.Invoke(_Original, new object[0]);
        }

        public void ScheduleStop()
        {
            _ScheduleStopMethodInfo.Invoke(_Original, new object[0]);
        }

        public void Clear()
        {
            _ClearMethodInfo.Invoke(_Original, new object[0]);
        }

        public void Dispose()
        {
            _DisposeMethodInfo.Invoke(_Original, new object[0]);
        }

        private void Original_Exception(object sender, Exceptions.ExceptionReachedEventArgs e)
        {
            // Called by the compiled delegate. The underlying sender is replaced with this
            // wrapper, so subscribers see the local type. The null-conditional covers the last
            // subscriber leaving after the underlying object has already raised the event.
            _ExceptionEvent?.Invoke(this, e);
        }

        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> decryptionCallback = null)
        {
            // The null target invokes the static method. Each call returns a new wrapper, and each
            // wrapper has its own compiled handler.
            return new QueueMessageClient(_GetInstanceMethodInfo.Invoke(null, new object[] { configuration.Original, decryptionCallback }));
        }

        /// <summary>
        /// Local counterpart of the underlying handler signature. Its argument type is the local
        /// class, which the compiled delegate constructs.
        /// </summary>
        public delegate void ExceptionEventHandler(object sender, Exceptions.ExceptionReachedEventArgs e);
    }

    #endregion

    #region Class SDKLogs

    /// <summary>
    /// Log-file settings forwarded to the underlying log configuration type. Its Original reaches
    /// MessageClientConfiguration through the _sdkLogConfig setter.
    /// </summary>
    public sealed class SDKLogs
    {
        private static readonly Type _OriginalType;

        private static readonly PropertyInfo _SDKFileSizeLimitInBytes;

        private static readonly PropertyInfo _SDKRetainedFileCountLimit;

        private static readonly PropertyInfo _SDKLogLevel;

        private readonly object _Original;

        public object Original
        {
            get
            {
                return _Original;
            }
        }

        public long FileSizeLimitInBytes
        {
            get
            {
                // The value is unboxed as long, so the underlying property must be long. An
                // int-typed property would throw InvalidCastException here.
                return (long)_SDKFileSizeLimitInBytes.GetValue(_Original);
            }
            set
            {
                _SDKFileSizeLimitInBytes.SetValue(_Original, value);
            }
        }

        public int RetainedFileCountLimit
        {
            get
            {
                return (int)_SDKRetainedFileCountLimit.GetValue(_Original);
            }
            set
            {
                _SDKRetainedFileCountLimit.SetValue(_Original, value);
            }
        }

        public int LogLevel
        {
            get
            {
                return (int)_SDKLogLevel.GetValue(_Original);
            }
            set
            {
                _SDKLogLevel.SetValue(_Original, value);
            }
        }

        static SDKLogs()
        {
            // As in the other wrappers, reading MessageClientAssembly ensures the assembly is
            // loaded before this lookup.
            _OriginalType = MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.SDKLogConfiguration");
            _SDKFileSizeLimitInBytes = _OriginalType.GetProperty("FileSizeLimitInBytes");
            _SDKRetainedFileCountLimit = _OriginalType.GetProperty("RetainedFileCountLimit");
            _SDKLogLevel = _OriginalType.GetProperty("LogLevel");
        }

        public SDKLogs()
        {
            _Original = Activator.CreateInstance(_OriginalType);
        }
    }

    #endregion
}
