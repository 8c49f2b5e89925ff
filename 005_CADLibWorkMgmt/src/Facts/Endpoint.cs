/*
 * Names the two ends of a span, its start or its finish.
 */
using FLib;
using NExtensions;

namespace CADLibWorkMgmt.Facts
{
    public enum Endpoint { Start, Finish }
}
