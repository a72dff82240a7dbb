/*
 * Xamarin.Forms list cell whose content is a DepartureView from DepartureView.CreateInstance,
 * created once for each cell.
 */
using Com.Evletro.Common.Efa.Basic;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// Departure view cell.
    /// </summary>
    public class DepartureViewCell : ViewCell
    {
        public DepartureViewCell()
        {
            DepartureView cellView = DepartureView.CreateInstance();
            this.View = cellView;
        }
    }
}
