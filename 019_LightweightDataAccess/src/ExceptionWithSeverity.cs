/*
 * Exception that carries an IsWarning flag, fixed at construction, alongside its message and inner
 * exception.
 */
using System;

namespace LightweightDataAccess {
  public class ExceptionWithSeverity: Exception {
    public readonly bool IsWarning;

    public ExceptionWithSeverity(string message, bool isWarning, Exception innerException)
      : base(message, innerException) => this.IsWarning = isWarning;
  }
}
