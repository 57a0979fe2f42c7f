/*
 * Writes log entries either to the SQLite log table through ZalmezoLogsService or to a text file.
 * Each public method builds a ZalmezoLogs record with the thread's CorrelationGuid from
 * ZalmezoCallParameters.GetInstance, a formatted description, a level, the local time and a JSON
 * copy of its arguments. It then hands the record to Log, which writes to the database and filters
 * by level, or to LogFile, which appends to the file without filtering. Each public method that
 * builds a record discards, in an empty catch, any exception raised while building it or writing
 * it to the file.
 */
using System;
using System.IO;
using Newtonsoft.Json;


namespace Zalmezo.Mobile.Helper
{
    public static class ZalmezoLog
    {
        #region Private & Public members

        /// <summary>
        /// Created once, when ZalmezoLog is first used. Its constructor opens the default database
        /// and creates the log table, blocking until that is done.
        /// </summary>
        private static ZalmezoLogsService ZalmezoLogsService = new ZalmezoLogsService();
        /// <summary>
        /// These numbers are stored as LogLevel. The gaps matter because Log compares Info and
        /// Debug against ZalmezoApplicationLogLevel with &lt;=.
        /// </summary>
        public enum ZalmezoLogLevel
        {
            Error = 0,
            Warning = 5,
            Info = 10,
            Debug = 20,
            Trace = 30
        }

        /// <summary>
        /// Placeholders: {0} is the class, {1} the method, {2} the message or exception text. For
        /// example, "Sync" and "Run" give "Start Sync - Run".
        /// </summary>
        private const string ZalmezoLogTagStart = "Start {0} - {1}";

        private const string ZalmezoLogTagEnd = "End {0} - {1}";

        private const string ZalmezoLogTagDebug = "Debug {0} - {1}: {2}";

        private const string ZalmezoLogTagError = "Error in {0} - {1}: {2}";

        /// <summary>
        /// Threshold for Info and Debug entries in Log. At 0, neither Info (10) nor Debug (20)
        /// reaches the database; a value of 20 would store both.
        /// </summary>
        public const int ZalmezoApplicationLogLevel = 0;

        #endregion Private & Public members

        #region Logging Methods

        /// <summary>
        /// Stores an Info entry. The parameters are serialized as one JSON array: LogStart("A",
        /// "B", 5, "x") stores [5,"x"]. With the threshold at 0, Log drops it because 10 &gt; 0.
        /// </summary>
        public static void LogStart(string className, string methodName, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagStart, className, methodName),
                    LogLevel = (int)ZalmezoLogLevel.Info,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                Log(log);
            }
            catch (Exception exception)
            {

            }
        }

        /// <summary>
        /// Same as LogStart, but with the "End" description.
        /// </summary>
        public static void LogEnd(string className, string methodName, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagEnd, className, methodName),
                    LogLevel = (int)ZalmezoLogLevel.Info,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                Log(log);
            }
            catch (Exception exception)
            {

            }
        }
        #endregion Logging Methods

        #region Debug Methods

        /// <summary>
        /// Stores an Error entry, which Log always inserts. The exception message goes into the
        /// description, and the stack trace, serialized as a JSON string, goes into SerializedJson.
        /// A null exception fails on exception.Message, and nothing is logged.
        /// </summary>
        public static void LogException(string className, string methodName, Exception exception)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagError, className, methodName, exception.Message),
                    LogLevel = (int)ZalmezoLogLevel.Error,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(exception.StackTrace)
                };

                Log(log);
            }
            catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// Passes a null message and no extra arguments, so the description reads "Debug class -
        /// method: " and the JSON is [].
        /// </summary>
        public static void LogDebug(string className, string methodName)
        {
            ZalmezoLog.LogDebug(className, methodName, null);
        }

        public static void LogDebug(string className, string methodName, string message, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();
                // A blank or null message becomes empty, so the format always gets a value.
                message = string.IsNullOrWhiteSpace(message) ? "" : message;

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagDebug, className, methodName, message),
                    LogLevel = (int)ZalmezoLogLevel.Debug,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                Log(log);
            }
            catch (Exception exception)
            {

            }
        }

        /// <summary>
        /// Builds the same record as LogStart but writes it with LogFile, which applies no level
        /// filter, so this Info entry is kept.
        /// </summary>
        public static void LogFileStart(string className, string methodName, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagStart, className, methodName),
                    LogLevel = (int)ZalmezoLogLevel.Info,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                LogFile(log);
            }
            catch (Exception exception)
            {

            }
        }

        public static void LogFileEnd(string className, string methodName, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagEnd, className, methodName),
                    LogLevel = (int)ZalmezoLogLevel.Info,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                LogFile(log);
            }
            catch (Exception exception)
            {

            }
        }

        public static void LogFileException(string className, string methodName, Exception exception)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagError, className, methodName, exception.Message),
                    LogLevel = (int)ZalmezoLogLevel.Error,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(exception.StackTrace)
                };

                LogFile(log);
            }
            catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// Same as LogDebug(className, methodName), but written to the file.
        /// </summary>
        public static void LogFileDebug(string className, string methodName)
        {
            ZalmezoLog.LogFileDebug(className, methodName, null);
        }

        public static void LogFileDebug(string className, string methodName, string message, params object[] parameters)
        {
            try
            {
                ZalmezoCallParameters zalmezoCallParameters = ZalmezoCallParameters.GetInstance();
                message = string.IsNullOrWhiteSpace(message) ? "" : message;

                ZalmezoLogs log = new ZalmezoLogs()
                {
                    CorrelationGuid = zalmezoCallParameters.CorrelationGuid,
                    LogDescription = string.Format(ZalmezoLogTagDebug, className, methodName, message),
                    LogLevel = (int)ZalmezoLogLevel.Debug,
                    LogDate = DateTime.Now,
                    SerializedJson = ConvertObject(parameters)
                };

                LogFile(log);
            }
            catch (Exception exception)
            {

            }
        }

        #endregion Debug Methods

        #region Private methods

        /// <summary>
        /// Being async void, this returns to its caller before the insert finishes, so the caller
        /// can't await it or see its result. Error, Warning and Trace are always stored; any other
        /// level is stored only when it is &lt;= ZalmezoApplicationLogLevel. Example: Debug (20)
        /// with a threshold of 0 fails every branch and is skipped.
        /// </summary>
        private static async void Log(ZalmezoLogs log)
        {
            if (log != null)
            {
                bool insert = false;

                if (log.LogLevel == (int)ZalmezoLogLevel.Error)
                {
                    insert = true;
                }
                else if (log.LogLevel == (int)ZalmezoLogLevel.Warning)
                {
                    insert = true;
                }
                else if (log.LogLevel == (int)ZalmezoLogLevel.Trace)
                {
                    insert = true;
                }
                else if (log.LogLevel <= ZalmezoApplicationLogLevel)
                {
                    insert = true;
                }

                if (insert)
                {
                    await ZalmezoLogsService.InsertLogAsync(log);
                }
            }
        }

        private static void LogFile(ZalmezoLogs log)
        {
            if (log != null)
            {
                // One fixed file in local app data. The writer appends, so each call adds its
                // entry after the previous ones.
                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp.txt");

                // Create the file, or add to it.
                using (StreamWriter writer = new StreamWriter(fileName, true))
                {
                    // Each entry is four lines in this order; CorrelationGuid and the id are not
                    // written, so file entries carry no Guid.
                    writer.WriteLine(log.LogDescription);
                    writer.WriteLine(log.LogLevel.ToString());
                    writer.WriteLine(log.LogDate.ToString());
                    writer.WriteLine(log.SerializedJson);
                }
            }
        }

        /// <summary>
        /// Serializes with default settings and no indentation. A null argument gives "null", and a
        /// serialization error gives an empty string instead of throwing.
        /// </summary>
        private static string ConvertObject(object objectToConvert)
        {
            try
            {
                return JsonConvert.SerializeObject(objectToConvert, Formatting.None, new JsonSerializerSettings());
            }
            catch (Exception exception)
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
