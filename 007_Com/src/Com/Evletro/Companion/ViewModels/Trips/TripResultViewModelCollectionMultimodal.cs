/*
 * Keeps two sorted sections in one observable list: the main trips, and, once AddAlternativeItems
 * gets trips, a PT header at index 0 and an alternatives header with the alternatives after it.
 * Both sections are filled by the base InsertOrdered with bounds taken from the header positions,
 * so each stays sorted on its own, and a trip already anywhere in the list is skipped.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    /// <summary>
    /// A result list that shows the trips of the active category first and the trips of the
    /// other categories below them as alternatives. Once alternatives exist, a header stands
    /// above each of the two parts.
    /// </summary>
    public class TripResultViewModelCollectionMultimodal : TripResultViewModelCollection
    {
        public static new Type TEMPLATE_TYPE = typeof(TripResultViewModelCollectionMultimodal);

        public static new TripResultViewModelCollectionMultimodal CreateInstance(List<TripViewModel> tripViewModels, IComparer<TripViewModel> comparer)
        {
            return (TripResultViewModelCollectionMultimodal)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { tripViewModels, comparer });
        }

        private TripViewModel _ptHeader;
        private TripViewModel _alternativesHeader;

        public TripResultViewModelCollectionMultimodal(List<TripViewModel> tripViewModels, IComparer<TripViewModel> comparer) : base(tripViewModels, comparer)
        {
        }

        public override void AddOrdered(List<TripViewModel> tripViewModels)
        {
            // Main trips go after the PT header, if there is one, and before the alternatives
            // header or the end of the list.
            int start = _ptHeader == null ? 0 : 1;
            InsertOrdered(tripViewModels, start, AlternativesHeaderIndex());
        }

        public void AddAlternativeItems(List<TripViewModel> tripViewModels)
        {
            if (tripViewModels.Count == 0)
            {
                return;
            }
            // Headers are created once, on the first non-empty batch; the PT header goes above the
            // main trips already listed and the alternatives header after them.
            if (_alternativesHeader == null)
            {
                _ptHeader = TripViewModel.CreateHeader(TripViewModel.TripViewType.PTHeader);
                _alternativesHeader = TripViewModel.CreateHeader(TripViewModel.TripViewType.AlternativesHeader);
                ObservableCollection.Insert(0, _ptHeader);
                ObservableCollection.Add(_alternativesHeader);
            }
            // Alternatives go after their header, up to the end of the list.
            InsertOrdered(tripViewModels, AlternativesHeaderIndex() + 1, ObservableCollection.Count);
        }

        public override void Clear()
        {
            base.Clear();
            // The headers are forgotten, so the next alternatives recreate them.
            _ptHeader = null;
            _alternativesHeader = null;
        }

        private int AlternativesHeaderIndex()
        {
            // Without headers, the whole list is the main section.
            return _alternativesHeader == null ? ObservableCollection.Count : ObservableCollection.IndexOf(_alternativesHeader);
        }
    }
}
