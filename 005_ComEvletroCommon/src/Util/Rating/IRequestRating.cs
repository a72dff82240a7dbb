namespace Com.Evletro.Common.Util.Rating
{
    /// <summary>
    /// Asks the platform to prompt the user for an app-store rating.
    /// </summary>
    public interface IRequestRating
    {
        public void RequestRating();
    }
}
