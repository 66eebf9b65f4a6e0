/*
 * Routes calls on the shared ILogger interface to log4net, putting source and description into
 * per-thread context properties before each event so layouts can print them. InitLogger loads the
 * log4net configuration and must run before output goes where configured. MyLog wraps the text of
 * one event, and LogMessage holds a priority, text, source and time.
 */
using System;
using log4net;
using Shared.Interfaces;

namespace MiriTor.Logger
{
    public struct MyLog
    {
        public string Message;
        public string Source;

        public MyLog(string message, string source)
        {
            Message = message;
            Source = source;
        }

        /// <summary>
        /// Only the message is rendered, so the source reaches the output through the context
        /// property, not through this object.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }
    }


    public class Logger : Shared.Interfaces.ILogger
    {
        /// <summary>
        /// The logger is named after the declaring type found by reflection, which is Logger.
        /// </summary>
        private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        public void InitLogger()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        void Shared.Interfaces.ILogger.Log(LogPriority priority, string message, string source)
        {
            // Context properties are per thread and keep their values until overwritten, so each
            // call sets the ones it uses before logging.
            log4net.ThreadContext.Properties["source"] = source;
            log4net.ThreadContext.Properties["destination"] = "";
            log4net.ThreadContext.Properties["description"] = "";
            // SYSTEM, the priority of every connector event, is logged at Info.
            if (priority == LogPriority.Error)
                log.Error(new MyLog(message, source));
            else if (priority == LogPriority.Warn)
                log.Warn(new MyLog(message, source));
            else if (priority == LogPriority.Info || priority == LogPriority.SYSTEM)
                log.Info(new MyLog(message, source));
            else if (priority == LogPriority.Debug)
                log.Debug(new MyLog(message, source));
        }

        void Shared.Interfaces.ILogger.Log(LogPriority priority, Exception exception, string source, string description)
        {
            log4net.ThreadContext.Properties["source"] = source;
            log4net.ThreadContext.Properties["description"] = description;
            // A priority outside these four branches writes nothing; the exception is passed along
            // so appenders can print its stack trace.
            if (priority == LogPriority.Error)
                log.Error(new MyLog(exception.Message, source), exception);
            else if (priority == LogPriority.Warn)
                log.Warn(new MyLog(exception.Message, source), exception);
            else if (priority == LogPriority.Info || priority == LogPriority.SYSTEM)
                log.Info(new MyLog(exception.Message, source), exception);
            else if (priority == LogPriority.Debug)
                log.Debug(new MyLog(exception.Message, source), exception);
        }
    }

    public struct LogMessage
    {
        public string Priority { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public DateTime Time { get; set; }

        public LogMessage(string priority, string message, string source, DateTime time)
        {
            Priority = priority;
            Message = message;
            Source = source;
            Time = time;
        }
    }
}
