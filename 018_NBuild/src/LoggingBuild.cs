/*
 * Provides the logging base for builds. Messages pass through a level filter, get an indentation
 * prefix and are sent to every registered ILogger; console and NLog sinks are supplied. Derived
 * builds call Error, Warning, Message, Debug, Trace or LogBuild with a composite format string.
 * log checks the level, formats the text once, then hands it to each logger through a per-level
 * delegate. Error and Warning also pass a lazy formatter to overridable hooks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace NBuild
{
    public enum ELoggingLevel
    {
        /// <summary>
        /// Order matters: a message is emitted when its level is at or below the configured one.
        /// Build, the last value, lets all six kinds through, and Error lets only errors through.
        /// </summary>
        Error, Warning, Message, Debug, Trace, Build
    }

    public interface ILogger
    {
        void Error(string message);
        void Warning(string message);
        void Message(string message);
        void Debug(string message);
        void Trace(string message);
        void Build(string message);
    }

    public class ConsoleLogger : ILogger
    {
        bool outputErrorsToStandardError;

        public ConsoleLogger(bool outputErrorsToStandardError)
        {
            this.outputErrorsToStandardError = outputErrorsToStandardError;
        }
        
        public void Error(string message)
        {
            // Only errors can be routed to standard error; every other level writes to standard
            // output.
            if (outputErrorsToStandardError)
                Console.Error.WriteLine(message);
            else
                Console.WriteLine(message);
        }

        public void Warning(string message) { Console.WriteLine(message); }
        public void Message(string message) { Console.WriteLine(message); }
        public void Debug(string message) { Console.WriteLine(message); }
        public void Trace(string message) { Console.WriteLine(message); }
        public void Build(string message) { Console.WriteLine(message); }
    }

    public class NLogLogger : ILogger 
    {
        readonly NLog.Logger log;
        public NLogLogger(NLog.Logger log)
        {
            this.log = log;
        }
        public void Error(string message) { log.Error(message); }
        public void Warning(string message) { log.Warn(message); }
        public void Message(string message) { log.Info(message); }
        public void Debug(string message) { log.Debug(message); }
        public void Trace(string message) { log.Trace(message); }
        /// <summary>
        /// NLog has no build level, so build messages are written at NLog's Trace level.
        /// </summary>
        public void Build(string message) { log.Trace(message); }
    }

    public abstract class LoggingBuild
    {
        ELoggingLevel LoggingLevel = ELoggingLevel.Build;

        readonly List<ILogger> loggers = new List<ILogger>();
        readonly List<string> indents = new List<string>();

        public bool LogTargetName;

        public LoggingBuild(ELoggingLevel loggingLevel, bool logTargetName)
        {
            LoggingLevel = loggingLevel;
            LogTargetName = logTargetName;
            // Precomputes 20 indentation strings, where entry i holds i*4 spaces (0, 4, ..., 76),
            // so formatting never builds them per message.
            for (int i = 0; i < 20; i++)
                indents.Add(string.Join("", Enumerable.Repeat(" ", i * 4)));
        }

        public LoggingBuild() : this(ELoggingLevel.Build, true) { }

        public void AddLogger(ILogger logger)
        {
            loggers.Add(logger);
        }

        public virtual void Error(string message, params Object[] args)
        {
            log(ELoggingLevel.Error, (l, m) => l.Error(m), message, args);
            // The hook receives a delegate, so the string is only formatted if an override invokes
            // it; unlike log, it calls string.Format even when args is empty.
            OnError(() => string.Format(message, args));
        }

        protected virtual void OnError(Func<string> getmsg) { }

        public virtual void Warning(string message, params Object[] args)
        {
            log(ELoggingLevel.Warning, (l, m) => l.Warning(m), message, args);
            OnWarning(() => string.Format(message, args));
        }

        protected virtual void OnWarning(Func<string> getmsg) { }

        public virtual void Message(string message, params Object[] args)
        {
            log(ELoggingLevel.Message, (l, m) => l.Message(m), message, args);
        }

        public virtual void Debug(string message, params Object[] args)
        {
            log(ELoggingLevel.Debug, (l, m) => l.Debug(m), message, args);
        }

        public virtual void Trace(string message, params Object[] args)
        {
            log(ELoggingLevel.Trace, (l, m) => l.Trace(m), message, args);
        }

        public virtual void LogBuild(string message, params Object[] args)
        {
            log(ELoggingLevel.Build, (l, m) => l.Build(m), message, args);
        }

        /// <summary>
        /// Filters by level before formatting, so suppressed messages cost no string.Format. Every
        /// logger receives the identical text, in the order the loggers were added.
        /// </summary>
        protected void log(ELoggingLevel level, Action<ILogger, string> logAction, string fmt, params Object[] args)
        {
            if (checkLogLevel(level))
            {
                var text = formatLogMessage(fmt, args);
                foreach (var logger in loggers)
                    logAction(logger, text);
            }
        }
        
        /// <summary>
        /// -1 means no indentation, because indent maps any negative depth to the empty entry.
        /// </summary>
        internal int depth = -1;

        bool checkLogLevel(ELoggingLevel level) { return LoggingLevel >= level; }

        string formatLogMessage(string fmt, params Object[] args)
        {
            // With no args the text is used as-is, so braces in a plain message are not read as
            // format items. With args it goes through string.Format: ("{0} done", "x") at depth 1
            // gives four spaces followed by "x done".
            return string.Format("{0}{1}", indent(depth), args.Length == 0 ? fmt : string.Format(fmt, args));
        }

        /// <summary>
        /// Doubles every brace so arbitrary text can be prepended to a format string: "f(a{b})"
        /// becomes "f(a{{b}})", which formats back to the original.
        /// </summary>
        public static string NormalizeFormatString(string fmt)
        {
            var result = fmt;
            if (fmt.Contains('{')) result = result.Replace("{", "{{");
            if (fmt.Contains('}')) result = result.Replace("}", "}}");
            return result;
        }

        /// <summary>
        /// Clamps depth into the table: 25 maps to the last entry (76 spaces), and -1 maps to the
        /// empty entry.
        /// </summary>
        string indent(int depth)
        {
            return depth >= indents.Count ? indents[indents.Count - 1] 
                 : depth >= 0             ? indents[depth]
                 :                          indents[0];
        }
    }
}
