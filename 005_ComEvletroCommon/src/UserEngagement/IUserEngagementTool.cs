namespace Com.Evletro.Common.UserEngagement
{
    /// <summary>
    /// Adapter Interface for inplacement of user engagement tools
    /// </summary>
    public interface IUserEngagementTool
    {
        /// <summary>
        /// Init returns the tool itself so it can be chained at construction.
        /// </summary>
        IUserEngagementTool Init();

        /// <summary>
        /// Send a hit event to the xtream push backend for user engagement
        /// </summary>
        /// <param name="eventName">name of the event (Analogon: Aktionspunkt)</param>
        void HitEvent(string eventName);

        /// <summary>
        /// Sends a user attribute to the xpush sdk.
        /// </summary>
        /// <param name="tagName">name of the user attribute (Analogon: Alias</param>
        void HitTag(string tagName);

        /// <summary>
        /// Sends a user attribute to the xpush sdk
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="tagValue"></param>
        void HitTag(string tagName, string tagValue);

    }
}
