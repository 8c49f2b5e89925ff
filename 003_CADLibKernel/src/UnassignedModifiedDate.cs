/*
 * Fixed date, 1 January 2000, exposed as a shared read-only value.
 */
using System;

namespace CADLibKernel
{
    public static class UnassignedModifiedDate
    {
        public static readonly DateTime Value = new DateTime(2000, 1, 1);
    }
}
