namespace Gantt
{
    using System;
    using NExtensions;

    /// <summary>
    /// The order is significant: its integer values index the header rows and the column widths.
    /// </summary>
    public enum TimeScale
    {
        Year,
        Quarter,
        Month,
        Day,
        DayOfWeek,
    }

    public enum LinkEndpoint
    {
        Start,
        Finish,
    }

    public enum BarHeight
    {
        Full,
        LowerHalf,
        UpperHalf
    }
    public enum BarAppearance
    {
        Independent,
        Dependent,
        Independent2,
        Dependent2,
        Future
    }
}
