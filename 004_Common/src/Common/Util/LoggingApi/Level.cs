namespace Telrevex.Util.Log
{
    public enum Level
    {
        Severe=6,
        Warning=5,
        Info=4,
        Fine=3,
        Finer=2,
        Finest=1
    }
}
