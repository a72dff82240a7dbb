/*
 * Chooses which device camera is used: rear or front.
 */
namespace Com.Evletro.Common.Views
{
    public enum CameraOptions
    {
        Rear,
        Front
    }
}
