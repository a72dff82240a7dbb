using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    /// <summary>
    /// The rows of one trip result list. Trips are kept in departure order and a trip that is
    /// already listed is not added twice, so the results of an earlier or later request can simply
    /// be added.
    /// </summary>
    public class TripResultViewModelCollection
    {
        public static Type TEMPLATE_TYPE = typeof(TripResultViewModelCollection);

        /// <summary>
        /// A null comparer orders by departure, then arrival.
        /// </summary>
        public static TripResultViewModelCollection CreateInstance(List<TripViewModel> tripViewModels, IComparer<TripViewModel> comparer)
        {
            return (TripResultViewModelCollection)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { tripViewModels, comparer });
        }

        protected readonly IComparer<TripViewModel> _comparer;

        public TripResultViewModelCollection(List<TripViewModel> tripViewModels, IComparer<TripViewModel> comparer)
        {
            _comparer = comparer ?? Comparer<TripViewModel>.Create(CompareByTime);
            if (tripViewModels != null)
            {
                AddOrdered(tripViewModels);
            }
        }

        /// <summary>
        /// What the list shows, headers included.
        /// </summary>
        public ObservableCollection<TripViewModel> ObservableCollection { get; } = new ObservableCollection<TripViewModel>();

        /// <summary>
        /// The trips in list order, without headers.
        /// </summary>
        public List<TripViewModel> TripItems
        {
            get { return ObservableCollection.Where(vm => vm.ViewType == TripViewModel.TripViewType.TripView).ToList(); }
        }

        public int Count
        {
            get { return TripItems.Count; }
        }

        public virtual void AddOrdered(List<TripViewModel> tripViewModels)
        {
            InsertOrdered(tripViewModels, 0, ObservableCollection.Count);
        }

        public virtual void Clear()
        {
            ObservableCollection.Clear();
        }

        /// <summary>
        /// Inserts each new trip into the rows from start to end (exclusive) in order; returns
        /// the end of that range after the inserts.
        /// </summary>
        protected int InsertOrdered(List<TripViewModel> tripViewModels, int start, int end)
        {
            foreach (TripViewModel viewModel in tripViewModels)
            {
                if (ObservableCollection.Any(vm => vm.Trip != null && vm.Trip.Equals(viewModel.Trip)))
                {
                    continue;
                }
                int index = start;
                while (index < end && _comparer.Compare(ObservableCollection[index], viewModel) <= 0)
                {
                    index++;
                }
                ObservableCollection.Insert(index, viewModel);
                end++;
            }
            return end;
        }

        private static int CompareByTime(TripViewModel a, TripViewModel b)
        {
            int result = a.Trip.RealtimeDepartureStamp.CompareTo(b.Trip.RealtimeDepartureStamp);
            return result != 0 ? result : a.Trip.RealtimeArrivalStamp.CompareTo(b.Trip.RealtimeArrivalStamp);
        }
    }
}
