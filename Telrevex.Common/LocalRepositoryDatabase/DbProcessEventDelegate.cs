namespace Telrevex.LocalRepositoryDatabase
{
    /// <summary>
    /// This delegate is called whenever the refreshing db process is initiated
    /// in order to implement a database copy rather efficiently.
    /// </summary>
    /// <param name="total">Total number of elements to iterate in the scanning process </param>
    /// <param name="current">Current element in the scanning process</param>
    public delegate void DatabaseEvent(int total, int current);
}
