namespace CSAppNative
{
    /// <summary>
    /// Parameter type codes of ParamDefs.idType that have numeric storage.
    /// </summary>
    public enum ParamTypes
    {
        I = 2,
        F = 3,
        IEnum = 18,
        FEnum = 19,
        E = 22,
        Edbl = 23,
    }
}
