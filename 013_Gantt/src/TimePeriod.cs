/*
 * One bar's Start and End, with the height and appearance it is drawn with.
 */
namespace Gantt
{
    using System;
    using NExtensions;
    using FLib;

    public struct TimePeriod
    {
        public DateTime Start;
        public DateTime End;
        public BarHeight BarHeight;
        public BarAppearance BarAppearance;
    }
}
