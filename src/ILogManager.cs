using System;

namespace TfsPlugIn.Runtime
{
    /// <summary>
    /// Logging operations that take the caller object as source, so each entry is attributed to the
    /// caller's class.
    /// </summary>
    public interface ILogManager
    {
        /// <summary>
        ///     Log the debug level message. Debug should be used to capture more detail of the process flow.
        /// </summary>
        /// <param name="source">Source of the error</param>
        /// <param name="ex">Exception object</param>
        /// <param name="message">Additional message from the function</param>
        void Debug(object source, Exception ex, params string[] message);

        /// <summary>
        ///     Log the debug level message. Debug should be used to capture more detail of the process flow.
        /// </summary>
        /// <param name="source">Source of the error</param>
        /// <param name="message">Additional message from the function</param>
        void Debug(object source, params string[] message);

        /// <summary>
        ///     Log the error message separately for each error. Error will log the runtime error during the
        ///     execution.
        /// </summary>
        /// <param name="source">Source of the error</param>
        /// <param name="ex">Exception object</param>
        /// <param name="message">Additional message from the function</param>
        void Error(object source, Exception ex, params string[] message);

        /// <summary>
        ///     Log the error message separately for each error. Error will log the runtime error during the
        ///     execution.
        /// </summary>
        /// <param name="source">Source of the error</param>
        /// <param name="message">Additional message from the function</param>
        void Error(object source, params string[] message);

        /// <summary>
        ///     Log the fatal message.
        /// </summary>
        /// <param name="source">Source of the fatal error</param>
        /// <param name="message">Additional message from the function</param>
        void Fatal(object source, params string[] message);

        /// <summary>
        ///     Log the fatal message.
        /// </summary>
        /// <param name="source">Source of the fatal error</param>
        /// <param name="ex">exception object</param>
        /// <param name="message">Additional message from the function</param>
        void Fatal(object source, Exception ex, params string[] message);

        /// <summary>
        ///     Log the message for informational purpose
        /// </summary>
        /// <param name="source">Source of method/class</param>
        /// <param name="message">Additional message from the function</param>
        void Info(object source, params string[] message);

        /// <summary>
        ///     Log the message for informational purpose
        /// </summary>
        /// <param name="source">Source of method/class</param>
        /// <param name="message">Additional message from the function</param>
        /// <param name="exception">exception object</param>
        void Info(object source, object message, Exception exception);

        /// <summary>
        /// Takes the logger's type directly, for callers that have no instance, such as static
        /// code.
        /// </summary>
        void Info(Type source, object message, Exception exception);

        /// <summary>
        ///     Serialize the given exception into the logger understable format
        /// </summary>
        /// <param name="exception">exception object from C#</param>
        /// <returns>serialized exception message</returns>
        string SerializeException(Exception exception);

        /// <summary>
        ///     Log the warning message. Warnin message is used to log the potential issue in the application runtime.
        /// </summary>
        /// <param name="source">Source of method/class</param>
        /// <param name="message">Additional message from the function</param>
        void Warn(object source, params string[] message);

        /// <summary>
        /// Logs the joined message at Warn level together with the exception, and only when Warn is
        /// enabled.
        /// </summary>
        void Warn(object source, Exception exception, params string[] message);
    }
}
