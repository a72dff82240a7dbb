using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views.Disruption
{
    /// <summary>
    /// Defines a filter for Disruptions.
    /// This filter can filter the output of Disruption by the type of disruption
    /// (e.g. disruption, information).
    /// It can not filter by disruption lines.
    /// </summary>
    public interface IDisruptionFilter
    {
        /// <summary>
        /// Filter the output of Disruption by the type of disruption
        /// (e.g. disruption, information).
        /// It can not filter by disruption lines.
        /// </summary>
        /// <param name="observableCollectionViewModel">The unfiltered ViewModel list</param>
        void Filter(ObservableCollection<Com.Evletro.Companion.ViewModels.Disruption.DisruptionLineViewModel> observableCollectionViewModel);

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>The view.</returns>
        View GetView();

        /// <summary>
        /// Gets or sets the change command.
        /// </summary>
        /// <value>The change command.</value>
        Command ChangeCommand { get; set; }
    }
}
