namespace Gantt
{
    using System;
    using NExtensions;

    /// <summary>
    /// Coarse to fine; a view lists the scales it shows in this order, and the finest one sets the
    /// width of the timeline. HalfMonth and Decade split months (1-15, 16-end; 1-10, 11-20, 21-end);
    /// the Hour_ scales split days into 12 h ... 5 min, and Minute_5 splits minutes into 5 s.
    /// </summary>
    public enum TimeScale
    {
        Year,
        Quarter,
        Month,
        HalfMonth,
        Decade,
        Day,
        DayOfWeek,
        Hour_12, Hour_6, Hour_4, Hour_3, Hour_2, Hour_1, Hour_30Min, Hour_20Min, Hour_10Min, Hour_5,
        Minute_5,
    }

    public enum LinkEndpoint
    {
        Start,
        Finish,
    }

    /// <summary>
    /// None is the plain bar of a row that shows one kind of bar; it is drawn like Full. Half is
    /// drawn like LowerHalf.
    /// </summary>
    public enum BarHeight
    {
        Full,
        LowerHalf,
        UpperHalf,
        None,
        Half
    }
    public enum BarAppearance
    {
        Independent,
        Dependent,
        Independent2,
        Dependent2,
        Future,
        Future_Changed,
        Branch,
        Inprogress,
        Regular
    }
}
