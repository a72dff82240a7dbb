using Com.Evletro.Common.EvletroEventArgs;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// Event listener for Trip Events
    /// </summary>
    public interface ITripEventListener
    {
        /// <summary>
        /// ContextMenu event triggered.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="args">Arguments.</param>
        void OnContextMenuEventTriggered(object source, EvletroEventArgs args);

        /// <summary>
        /// BookingOnDemand button clicked.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="args">Arguments.</param>
        void OnBookingOnDemandButtonClicked(object source, EvletroEventArgs args);

        /// <summary>
        /// BookingOnDemandCancel button clicked.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="args">Arguments.</param>
        void OnBookingOnDemandCancelButtonClicked(object source, EvletroEventArgs args);
    }
}
