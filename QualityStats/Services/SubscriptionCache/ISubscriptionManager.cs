namespace QualityStats.Services.SubscriptionCache
{
    internal interface ISubscriptionManager
    {
        int GetMaxMinutesForSession();
        int GetMaxMinutesBetweenPosts();
    }
}
