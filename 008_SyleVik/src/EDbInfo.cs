namespace SyleVik
{
    /// <summary>
    /// Names of DbInfo properties (DBPROPERTY column).
    /// </summary>
    public enum EDbInfo
    {
        dbUpdateUserGroups,
        Timestamp,
    }
}
