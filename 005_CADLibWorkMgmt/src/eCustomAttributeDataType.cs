/*
 * Lists the kinds of value a custom attribute can hold.
 */
namespace CADLibWorkMgmt
{
    public enum eCustomAttributeDataType
    {
        /// <summary>
        /// Starting at 1 gives Integer, Real and DateTime the values 2, 3 and 4.
        /// </summary>
        Text = 1,
        Integer,
        Real,
        DateTime
    }
}
