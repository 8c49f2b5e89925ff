/*
 * Bit flags for centering on a parent horizontally, vertically, or both.
 */
using System;

namespace CymeVia
{
    [Flags]
    public enum ECenterParent
    {
        None = 0,
        Horizontally = 1,
        Vertically = 2,
        Both = Horizontally | Vertically
    }
}
