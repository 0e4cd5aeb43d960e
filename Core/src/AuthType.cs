namespace Core
{
    /// <summary>
    /// Sent to the server as an integer with every authenticated call.
    /// </summary>
    public enum AuthType
    {
        TCA = 0,
        TSID = 1
    }
}
