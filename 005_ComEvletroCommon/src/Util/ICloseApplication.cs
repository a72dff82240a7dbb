namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// Platform hook for closing the app.
    /// </summary>
    public interface ICloseApplication
    {
        //Platform specific logic. So far iOS does not provide a function to close an Application
        void CloseApplication();
    }
}
