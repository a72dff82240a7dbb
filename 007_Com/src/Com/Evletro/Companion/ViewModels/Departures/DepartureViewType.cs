namespace Com.Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// Defines the departure view type.
    /// </summary>
    public enum DepartureViewType
    {
        /// <summary>
        /// The departure view.
        /// </summary>
        DepartureView,

        /// <summary>
        /// The more view.
        /// </summary>
        MoreView
    }
}
