namespace SupportCollector.DataHelper
{
    /// <summary>
    /// The registry value types the collectors export; anything else is UNDEFINED.
    /// </summary>
    public enum RegKeyType
    {
        REG_SZ,
        REG_DWORD,
        REG_BINARY,
        REG_MULTI_SZ,
        UNDEFINED
    }
}
