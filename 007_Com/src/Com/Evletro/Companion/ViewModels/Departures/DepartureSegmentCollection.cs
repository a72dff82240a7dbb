/*
 * Groups departure view models under one header and can append a "more departures" entry whose
 * arrival flag is copied from the last item. The constructor fills the list once;
 * UpdateRelativeDepartureTime later refreshes every item's relative time and may drop past
 * entries, while DepartureCount ignores the more entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Departures
{
    public class DepartureSegmentCollection : ObservableCollection<DepartureViewModel>
    {
        public DepartureHeaderViewModel Header { get; private set; }
        private IEnumerable<DepartureViewModel> _items;
        private DepartureViewModel _moreDepartures;
        public DepartureSegmentCollection(DepartureHeaderViewModel header, IEnumerable<DepartureViewModel> items, bool showMoreDepartures, ViewModelListener moreDeparturesViewModelListener)
        {
            // Each pass overwrites this, so it ends as the last item's flag, or false when items
            // is empty.
            var isArrival = false;
            Header = header;
            _items = items;
            foreach (var item in items)
            {
                isArrival = item.Departure.IsArrival;
                // Adding to Items directly skips change notifications while the collection is
                // being built.
                Items.Add(item);
            }
            if (showMoreDepartures)
            {
                var departure = new Departure { DeparturePoint = header.DeparturePoint, IsArrival = isArrival };
                _moreDepartures = DepartureViewModel.CreateInstance(DepartureViewType.MoreView, departure);
                _moreDepartures.ViewModelListener = moreDeparturesViewModelListener;
                _moreDepartures.ViewClickCommand = new Command(() => _moreDepartures.ShowMoreDepartures());
                Items.Add(_moreDepartures);
            }
        }

        public void UpdateRelativeDepartureTime()
        {

            foreach (var item in Items)
            {
                item.UpdateRelativeDepartureTime();
            }

            var isNowSetAsDateTime = ((DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting"))?.IsNowSetAsDateTime;
            // A missing DateTimeSetting gives null, which counts as "now", so pruning still runs.
            if (AppConfig.Instance.Departures_RemoveDeparturesWithNegativeTimes && (isNowSetAsDateTime ?? true))
            {
                // Walking backwards keeps indices not yet visited valid after RemoveAt, and
                // RemoveAt does raise change notifications.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    var vm = Items[i];
                    if (vm.ViewType != DepartureViewType.MoreView && vm.TimeToDeparture < 0)
                    {
                        this.RemoveAt(i);
                    }
                }
            }
        }

        public int DepartureCount()
        {
            return Items.Where(arg => arg.ViewType != DepartureViewType.MoreView).Count();
        }
    }
}
