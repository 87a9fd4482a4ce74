using System;
using System.Collections.Generic;
using System.Configuration;
using System.Transactions;

namespace Mivenor.Logging
{
    /// <summary>
    /// Class used to process and log exceptions.
    /// </summary>
    public class LogManager
    {
        #region Private Members

        /// <summary>
        /// List of available log taget adaptors. All exceptions are routed to 
        /// each target in the list.
        /// </summary>
        private static List<ILogAdapter> _adapters = new List<ILogAdapter>();

        /// <summary>
        /// Structure handling the last logged exception. Used to prevent a single error from logging twice.
        /// </summary>
        private static LogDetail _lastException;
        
        /// <summary>
        /// When <c>true</c>, indicates that the LogManager has been configured; when <c>false</c>, configuration needs to be performed.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// Optional custom event handler.
        /// </summary>
        private static OnErrorLogged _handler = null;
        
        /// <summary>
        /// Name of the current application.
        /// </summary>
        private static string _applicationName = "";

        #endregion

        #region Public Methods

        /// <summary>
        /// Logs an exception with default <see cref="Severities.Low"/> severity level.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public static void LogError(Exception ex)
        {
            // When there is no TargetSite, the literal text "Null" is logged for the assembly,
            // type and method. The inner message goes on as a format string, so its braces are
            // escaped.
            InvokeHandlers(ex.Source ?? "Null", ex.TargetSite != null ? ex.TargetSite.Module.Assembly.FullName : "Null", 
                ex.TargetSite != null ? ex.TargetSite.DeclaringType.FullName : "Null", 
                ex.TargetSite != null ? ex.TargetSite.Name : "Null", Severities.Low, ex.ToString(), ex.InnerException != null ? ex.InnerException.Message.Replace("{", "{{").Replace("}", "}}") : "Null");
        }

        /// <summary>
        /// Logs an exception with the supplied <see cref="Severities"/> severity level.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="severity">The severity.</param>
        public static void LogError(Exception ex, Severities severity)
        {
            InvokeHandlers(ex.Source ?? "Null", ex.TargetSite != null ? ex.TargetSite.Module.Assembly.FullName : "Null", 
                ex.TargetSite != null ? ex.TargetSite.DeclaringType.FullName : "Null", 
                ex.TargetSite != null ? ex.TargetSite.Name : "Null", severity, ex.ToString(), ex.InnerException != null ? ex.InnerException.Message.Replace("{", "{{").Replace("}", "}}") : "Null");
        }

        /// <summary>
        /// Logs an exception with the supplied <see cref="Severities"/> severity level.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="errorMessage">An optional message</param>
        /// <param name="messageParameters">Optional message parameters</param>
        public static void LogError(Exception ex, Severities severity, string errorMessage, params string[] messageParameters)
        {
            // With no error message, "Null" becomes the format string, and any messageParameters
            // are ignored by string.Format.
            InvokeHandlers(ex.Source ?? "Null", ex.TargetSite != null ? ex.TargetSite.Module.Assembly.FullName : "Null",
                ex.TargetSite != null ? ex.TargetSite.DeclaringType.FullName : "Null", 
                ex.TargetSite != null ? ex.TargetSite.Name : "Null", 
                severity, ex.ToString() ?? "Null", errorMessage ?? "Null", messageParameters);
        }

        /// <summary>
        /// Logs an exception with assembly and type information.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="className">Name of the failing class.</param>
        /// <param name="method">Name of the failing method.</param>
        /// <param name="severity">The exception severity.</param>
        /// <param name="exceptionText">The exception text.</param>
        public static void LogError(string assembly, string className, string method, Severities severity, string exceptionText)
        {
            // An empty error message still passes through string.Format, giving an empty Message.
            InvokeHandlers(null, assembly, className, method, severity, exceptionText, "");
        }

        /// <summary>
        /// Logs an exception with assembly and type information.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="className">Name of the failing class.</param>
        /// <param name="method">Name of the failing method.</param>
        /// <param name="severity">The exception severity.</param>
        /// <param name="exceptionText">The exception text.</param>
        /// <param name="errorMessage">An optional message</param>
        /// <param name="messageParameters">Optional message parameters</param>
        public static void LogError(string assembly, string className, string method, Severities severity, string exceptionText, string errorMessage, params string[] messageParameters)
        {
            InvokeHandlers(null, assembly, className, method, severity, exceptionText, errorMessage ?? "", messageParameters);
        }

        /// <summary>
        /// Registers a log adapter.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public static void RegisterLogAdapter(ILogAdapter adapter)
        {
            _adapters.Add(adapter);
            // Each adapter is hooked into the handler delegate. Registering the same adapter twice
            // makes it log twice.
            _handler += new OnErrorLogged(adapter.LogError);
        }

        /// <summary>
        /// Registers an error handler event with the log manager.  Any exceptions passed to the log manager will call
        /// these handlers.
        /// </summary>
        /// <param name="errorHandler">The error handler.</param>
        public static void RegisterErrorHandler(OnErrorLogged errorHandler)
        {
            _handler += errorHandler;
        }

        /// <summary>
        /// Configures this adapter
        /// </summary>
        private static void Initialize()
        {
            // If the section is missing, _initialized stays false, so every log call reads the
            // configuration again.
            LogManagerSection section = (LogManagerSection) ConfigurationManager.GetSection("LogManager");

            //Just return if it wasn't supplied by the caller.
            if (section == null) 
                return;

            _applicationName = section.Application;
            // Set before the adapters load, so one that fails is not retried and the earlier ones
            // are not registered again.
            _initialized = true;

            foreach (LogAdapterElement element in section.LogAdapters)
            {
                // AdapterType must have a public parameterless constructor and must implement
                // ILogAdapter, or the cast throws.
                //dynamically create the adapter type, load its configuration from the element, and register it.
                ILogAdapter adapter = (ILogAdapter) Activator.CreateInstance(element.AdapterType);
                adapter.LoadConfiguration(element.ConfigurationXml);
                RegisterLogAdapter(adapter);
            }
        }

        /// <summary>
        /// Controls the invocation of the handler events
        /// </summary>
        /// <param name="application">The application ID that caused the exception; null for the configured name.</param>
        /// <param name="assembly">The assembly that caused the exception.</param>
        /// <param name="className">The <see cref="Type"/> that caused the exception.</param>
        /// <param name="method">The name of the method in which the exception occurred.</param>
        /// <param name="severity">The current <see cref="Severities"/> level of the exception.</param>
        /// <param name="exceptionText">The message indicated by the input exception.</param>
        /// <param name="errorMessage">An optional user-supplied error message</param>
        /// <param name="messageParameters">Optional string-replace parameters for the user-supplied error string.</param>
        private static void InvokeHandlers(string application, string assembly, string className, string method, Severities severity, string exceptionText, string errorMessage, params string[] messageParameters)
        {
            // Ensure that logging does not participate in the current
            // transaction. All success or failures must be independent
            // from the current transaction.

            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                //If this is the first invocation of the method, load all log providers

                // Concurrent first calls wait here, so the adapters register once.
                lock (_adapters)
                {
                    if (!_initialized)
                    {
                        Initialize();
                    }
                }

                //create a new LogDetail for comparison against the last LogDetail.
                LogDetail detail = new LogDetail
                                       {
                                           Application = application ?? _applicationName,
                                           Assembly = assembly,
                                           ClassName = className,
                                           Exception = exceptionText,
                                           MachineName = Environment.MachineName,
                                           Message = string.Format(errorMessage, (object[]) messageParameters),
                                           Method = method,
                                           Severity = severity.ToString(),
                                           UserName = Environment.UserName
                                       };

                //check to ensure the exception handler is not null, and the exceptions do not match (to prevent multiple logging when an error is rethrown)
                if (_handler != null && (_lastException == null || !_lastException.Equals(detail)))
                {
                    //Set the last exception to prevent duplicate logging
                    _lastException = detail;
                    // The raw errorMessage and parameters go to the handlers, not the formatted
                    // Message.
                    _handler(detail.MachineName, detail.UserName, detail.Application, detail.Assembly, detail.ClassName, detail.Method, severity, detail.Exception, errorMessage, messageParameters);
                }
            }
        }

        #endregion
    }
}
