/*
 * Counts nested Enter calls; disposing the returned object undoes one, and IsEntered holds while
 * the count is nonzero.
 */
using System;

namespace CADLibKernel
{
    public class ReentryMonitor : IDisposable
    {
        private int _referenceCount;

        public IDisposable Enter()
        {
            _referenceCount++;
            return this;
        }

        public void Dispose()
        {
            _referenceCount--;
        }

        public bool IsEntered => _referenceCount != 0;
        public object Tag { get; set; }
    }
}
