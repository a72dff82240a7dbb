namespace Com.Evletro.Common.Http
{
    public interface INetworkInformation
    {
        /** Anwers if Internet Connection is possible. */
        bool HasInternetAccess();
    }
}
