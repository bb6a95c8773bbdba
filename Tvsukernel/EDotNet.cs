/*
 * Enumerates the .NET Framework variants, numbered from zero upward.
 */
namespace Tvsukernel
{
    public enum EDotNet
    {
        Framework35 = 0,
        Framework4Client,
        Framework4Full,
        Framework452
    }
}
