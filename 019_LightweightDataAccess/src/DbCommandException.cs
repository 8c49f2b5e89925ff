/*
 * Wraps a database exception, prefixing its message with bracketed debug info and appending the
 * failing command text to the inner stack trace.
 */
using FLib;
using NExtensions;
using System;

namespace LightweightDataAccess {
  // WrapperException including the command text to aid debugging of db errors
  public class DbCommandException: ExceptionWithSeverity {
    private readonly string commandText;
    private readonly Str debugInfo;

    public DbCommandException(Str commandText, Str debugInfo, Exception innerException)
      : this(commandText, debugInfo, false, innerException) {
    }

    public DbCommandException(Str commandText, Str debugInfo, bool isWarning, Exception innerException)
      : base(innerException.Message, isWarning, innerException) {
      this.commandText = commandText;
      this.debugInfo = debugInfo;
    }

    public override string Message => DebugInfo + base.Message;
    public override string StackTrace => InnerException.StackTrace + Environment.NewLine + Environment.NewLine + DebugInfo + this.commandText;
    /// <summary>
    /// Blank or whitespace debug info yields no prefix at all.
    /// </summary>
    private Str DebugInfo => this.debugInfo.IsEmptyOrWhiteSpace ? Str.Empty : "[{0}] ".With(this.debugInfo);
  }
}
