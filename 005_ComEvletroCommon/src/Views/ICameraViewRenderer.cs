/*
 * Declares starting and stopping the camera behind a camera view.
 */
namespace Com.Evletro.Common.Views
{
    public interface ICameraViewRenderer
    {
        void StartCamera();
        void StopCamera();
    }
}
