/*
 * Declares a heartbeat loop with added and removed listeners and a settable period.
 */
namespace Com.Evletro.Common.Util
{
    public interface IMainLoop
    {
        void AddListener(MainLoop.HeartbeatListener listener);
        void RemoveListener(MainLoop.HeartbeatListener listener);
        void SetPeriod(int period);
    }
}
