/*
 * Picks the list cell template for each TripViewModel by its ViewType: a TripViewCell for trip
 * rows, or one of the PT and alternatives header cells. The three DataTemplates are created once
 * in the constructor and shared by every item.
 */
using Com.Evletro.Companion.ViewModels.Trips;
using Xamarin.Forms;


namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripViewTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _tripView;
        private readonly DataTemplate _tripViewPT;
        private readonly DataTemplate _tripViewAlternatives;

        public TripViewTemplateSelector()
        {
            _tripView = new DataTemplate(typeof(TripViewCell));
            _tripViewPT = new DataTemplate(typeof(TripViewPTHeaderViewCell));
            _tripViewAlternatives = new DataTemplate(typeof(TripViewAlternativesHeaderViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws an InvalidCastException for an item that is not a TripViewModel. A
            // null item returns null, and so does a ViewType that matches none of the three
            // checks.
            var viewModel = (TripViewModel) item;
            if (viewModel == null)
            {
                return null;
            }
            if (viewModel.ViewType.Equals(TripViewModel.TripViewType.TripView))
            {
                return _tripView;
            }
            if (viewModel.ViewType.Equals(TripViewModel.TripViewType.PTHeader))
            {
                return _tripViewPT;
            }
            if (viewModel.ViewType.Equals(TripViewModel.TripViewType.AlternativesHeader))
            {
                return _tripViewAlternatives;
            }
            return null;
        }
    }
}
