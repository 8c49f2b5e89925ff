/*
 * Exposes a fixed build timestamp and source revision number as static read-only values.
 */
using System;

namespace CADLibKernel
{
    public static class AssemblyInfoEx
    {
        public static readonly DateTime Timestamp = DateTime.Parse("2021-07-02 04:52:30");
        public static readonly int SourceRevision = Convert.ToInt32("46878");
    }
}
