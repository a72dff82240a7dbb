namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// Screen brightness is read and set as a percentage from 0 to 100.
    /// </summary>
    public interface IDeviceUtil
    {
        /**
         * returns the currently set screen brightness in percent (0-100)
         */
        float GetScreenBrightness();

        /**
         * sets the currently set screen brightness in percent (0-100)
         */
        void SetScreenBrightness(float percentage);
    }
}
