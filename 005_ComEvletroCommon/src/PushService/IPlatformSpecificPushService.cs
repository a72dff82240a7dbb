/*
 * Declares a platform push token source that reports whether renewal is needed.
 */
namespace Com.Evletro.Common.PushService
{
    public interface IPlatformSpecificPushService
    {
        string GetToken();
        bool DeactivateToken();
        bool RequiresTokenRenewal { get; }
    }
}
