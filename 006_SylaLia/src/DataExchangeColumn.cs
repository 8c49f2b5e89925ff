/*
 * Lists the column data types; their integer values are used as type codes.
 */
namespace SylaLia
{
    public class DataExchangeColumn
    {
        public enum EColumnDataType { dtString, dtInt, dtSmallint, dtBinary, dtDouble, dtDateTime, dtBit, dtGUID, dtTinyint, dtGeometry, dtXml, dtMemo } ;                
    }    
}
