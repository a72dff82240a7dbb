namespace Com.Evletro.Common.Util.Analytics
{
    /// <summary>
    /// The platform's Firebase analytics, got through the DependencyService; InitAnalyticsTool
    /// sets it up and returns the tool the AnalyticsManager sends to.
    /// </summary>
    public interface IFirebaseAnalyticsTool
    {
        IAnalyticsTool InitAnalyticsTool();
    }
}
