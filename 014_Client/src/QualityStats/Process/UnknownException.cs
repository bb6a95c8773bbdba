using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The help center failed for an unknown reason.
    /// </summary>
    public class UnknownException : Exception
    {
    }
}
