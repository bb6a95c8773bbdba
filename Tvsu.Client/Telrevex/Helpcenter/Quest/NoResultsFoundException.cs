using System;

namespace Telrevex.Helpcenter.Quest
{
    /// <summary>
    /// The help center has no results for the current system.
    /// </summary>
    public class NoResultsFoundException : Exception
    {
    }
}
