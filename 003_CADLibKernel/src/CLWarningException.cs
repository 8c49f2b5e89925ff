/*
 * Defines an exception type whose constructors always pass true as the second base argument,
 * alongside the message and an optional inner exception.
 */
using System;
using LightweightDataAccess;

namespace CADLibKernel
{
    public class CLWarningException : ExceptionWithSeverity
    {
        public CLWarningException(string message) : base(message, true, null)
        {
        }

        public CLWarningException(string message, Exception innerException) : base(message, true, innerException)
        {
        }
    }
}
