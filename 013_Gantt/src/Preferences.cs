/*
 * Orientation choices, and which chart parts show: none, table, graph or both.
 */
namespace Gantt
{
    using System.Collections.Generic;
    using FLib;

    public enum eOrientation { Horizontal, Stack }
    public enum eChartPart { None, Table, Graph, Both }
}
