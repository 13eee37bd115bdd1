/*
 * Sends the command-line words through the shared log manager at each level, then throws an
 * exception wrapping an inner one, logs it against an instance and against a type, and prints its
 * serialized chain.
 */
using System;

namespace TfsPlugIn.Runtime.Example
{
    /// <summary>
    /// Logs the words given on the command line at every level, then with an exception chain.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var logManager = TfsLogManager.Instance;
            var source = new Program();
            logManager.Debug(source, args);
            logManager.Info(source, args);
            logManager.Warn(source, args);
            logManager.Error(source, args);
            logManager.Fatal(source, args);

            // The words are joined with no separator, so the arguments a and b give ab.
            var message = string.Concat(args);
            try
            {
                throw new Exception(message, new InvalidOperationException("inner"));
            }
            catch (Exception ex)
            {
                logManager.Error(source, ex, args);
                logManager.Info(typeof(Program), message, ex);
                Console.WriteLine(logManager.SerializeException(ex));
            }
        }
    }
}
