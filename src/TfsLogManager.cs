/*
 * Routes plug-in log calls to log4net through one process-wide instance reached via Instance. The
 * first access builds that instance, and its constructor loads log4net.config and throws if
 * log4net ends up unconfigured. Each logging method resolves a logger named after the runtime type
 * of its source argument, using a lock-guarded cache. It then joins its message parts with
 * string.Concat and writes at its level when that level is enabled. SerializeException flattens an
 * exception chain into one text block for callers that want it as a string.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using log4net;
using log4net.Config;

#endregion

namespace TfsPlugIn.Runtime
{
    public sealed class TfsLogManager : ILogManager
    {
        private static readonly object _lock = new object();
        private static readonly ILog Log = LogManager.GetLogger(typeof (TfsLogManager));

        /// <summary>
        /// PublicationOnly lets racing threads each run the constructor, and so Initialize, with
        /// only one result kept. A constructor that throws is not cached, so the next Instance
        /// access tries again.
        /// </summary>
        private static readonly Lazy<TfsLogManager> _logManager = new Lazy<TfsLogManager>(() => new TfsLogManager(),
            LazyThreadSafetyMode.PublicationOnly);

        private bool _logInitialized;

        /// <summary>
        /// Maps each source type to its log4net logger. It is only touched inside the lock in
        /// GetLogger, because Dictionary is not safe for concurrent writers.
        /// </summary>
        private readonly Dictionary<Type, ILog> _loggers = null;

        private TfsLogManager()
        {
            _loggers = new Dictionary<Type, log4net.ILog>();
            Initialize();
        }

        public static TfsLogManager Instance
        {
            get { return _logManager.Value; }
        }

        private void Initialize()
        {
            // log4net.config is read from the folder of this assembly (TfsPlugIn.Runtime.dll).
            // ConfigureAndWatch also reloads the file whenever it changes; a missing file leaves
            // the repository unconfigured, and the check below then fails.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(TfsLogManager).Assembly.Location), "log4net.config")));
            if (!LogManager.GetRepository().Configured)
            {
                throw new Exception("Configuration file contain incorrect/no Log4Net configuration");
            }
            _logInitialized = true;
        }

        /// <summary>
        ///     Serialize the given exception in user friendly format with explanation.
        /// </summary>
        /// <param name="exception">exception object to serialize</param>
        /// <returns>serialized message from the given exception</returns>
        public string SerializeException(Exception exception)
        {
            return SerializeException(exception, string.Empty);
        }

        /// <summary>
        /// Recurses down InnerException, appending each level's message and stack trace with a
        /// blank line between levels. For example, an outer exception A wrapping an inner B gives
        /// A, newline, A's stack, blank line, B, newline, B's stack. A null exception yields an
        /// empty string.
        /// </summary>
        private string SerializeException(Exception e, string exceptionMessage)
        {
            if (e == null) return string.Empty;
            exceptionMessage = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}\n{3}",
                exceptionMessage, string.IsNullOrEmpty(exceptionMessage) ? string.Empty : "\n\n", e.Message, e.StackTrace);
            if (e.InnerException != null) exceptionMessage = SerializeException(e.InnerException, exceptionMessage);
            return exceptionMessage;
        }

        /// <summary>
        /// Each logging method reads source.GetType(), so a null source throws. Message parts are
        /// joined with no separator, and a call with no parts logs an empty string.
        /// </summary>
        public void Info(object source, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsInfoEnabled) log.Info(string.Concat(message));
        }

        public void Warn(object source, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsWarnEnabled) log.Warn(string.Concat(message));
        }


        public void Warn(object source, Exception exception, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsWarnEnabled) log.Warn(string.Concat(message), exception);
        }


        public void Fatal(object source, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsFatalEnabled) log.Fatal(string.Concat(message));
        }

        public void Fatal(object source, Exception ex, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsFatalEnabled) log.Fatal(string.Concat(message), ex);
        }


        public void Debug(object source, Exception ex, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsDebugEnabled) log.Debug(string.Concat(message), ex);
        }

        public void Debug(object source, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsDebugEnabled) log.Debug(string.Concat(message));
        }



        public void Error(object source, Exception ex, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsErrorEnabled) log.Error(string.Concat(message), ex);
        }


        public void Error(object source, params string[] message)
        {
            var log = GetLogger(source.GetType());
            if (log.IsErrorEnabled) log.Error(string.Concat(message));
        }

        /// <summary>
        /// Forwards to the Type overload using the runtime type of source.
        /// </summary>
        public void Info(object source, object message, Exception exception)
        {
            Info(source.GetType(), message, exception);
        }

        /// <summary>
        /// Unlike the string overloads, this skips the IsInfoEnabled check and passes the message
        /// object straight to log4net.
        /// </summary>
        public void Info(Type source, object message, Exception exception)
        {
            GetLogger(source).Info(message, exception);
        }

        /// <summary>
        /// Not part of ILogManager, so callers reach it only through the concrete TfsLogManager
        /// type.
        /// </summary>
        public void Fatal(object source, object message, Exception exception)
        {
            GetLogger(source.GetType()).Fatal(message, exception);
        }

        /// <summary>
        /// Returns the cached logger for source, creating and storing it on first request. The
        /// whole lookup runs under the static lock, so concurrent first calls for one type add a
        /// single entry.
        /// </summary>
        private ILog GetLogger(Type source)
        {
            ILog tempLog = null;
            lock (_lock)
            {
                if (_loggers.ContainsKey(source))
                {
                    return _loggers[source];
                }
                tempLog = log4net.LogManager.GetLogger(source);
                _loggers.Add(source, tempLog);
                return tempLog;
            }
        }
    }
}
