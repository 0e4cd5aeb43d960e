using System;

namespace Core.Exceptions
{
    /// <summary>
    /// The local change is stored but the server did not take it; the next sync sends it again.
    /// </summary>
    public class InstantSyncException : Exception
    {
    }
}
