/*
 * Keeps a flat, bindable list of order rows grouped under segment headers, with an optional
 * balance row at index 0. Items is what a view binds to, while _segments pairs each header row
 * with its own order rows, so a position in Items can be worked out as header index plus offset.
 * AddToSegment, RemoveOrder and ReplaceWithNewOrder update both structures together under one
 * lock, and SetBalanceInList and Clear handle the balance row and the whole list. Those calls
 * leave separator flags alone; FixSeparatorVisibility recomputes them afterwards.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.ViewModels
{
    public class EvletroTicketingOrderSegments
    {

        /// <summary>
        /// Display order is the balance row if set, then each header directly followed by its order
        /// rows. Every change to it in this class happens inside a lock on _lockobject.
        /// </summary>
        public ObservableCollection<EvletroTicketingOrderViewModel> Items { get; private set; } = new ObservableCollection<EvletroTicketingOrderViewModel>();
        /// <summary>
        /// Each header row is paired with its order rows, newest TransactionTime first. Headers are
        /// built with a null ticket, so only SegmentName identifies them. The balance row is never
        /// stored here, so HasOrder, FindViewModelForOrder and CountOfOrders do not see it.
        /// </summary>
        private readonly List<KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>>> _segments = new List<KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>>>();

        public const string ORDERSEGMENT_ACTIVE = "EvletroTicketing_Orders_ActiveOrders";
        public const string ORDERSEGMENT_RECENT = "EvletroTicketing_Orders_RecentOrders";
        public const string ORDERSEGMENT_FUTURE = "EvletroTicketing_Orders_FutureOrders";
        public const string ORDERSEGMENT_BALANCE = "EvletroTicketing_Orders_BalanceOrders";

        private ViewModelListener _viewModelListener;
        /// <summary>
        /// Null until SetBalanceInList runs, and null again after Clear; while set, it moves every
        /// new header one slot down.
        /// </summary>
        private EvletroTicketingOrderViewModel _balanceViewModel;
        private object _lockobject = new object();


        public EvletroTicketingOrderSegments(ViewModelListener viewModelListener)
        {
            _viewModelListener = viewModelListener;
        }

        /// <summary>
        /// Adds a ticket under the named segment and creates that segment's header the first time
        /// the name is seen. A ticket that Equals one already listed is ignored.
        /// </summary>
        public void AddToSegment(String segmentName, EvletroTicketingPurchasedTicket order)
		{
            lock (_lockobject)
            {

                // new order/pass is already in list -> nothing to do
                if (HasOrder(order))
                {
                    return;
                }

                bool isAdded = false;
                foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                {
                    // In an existing segment the row goes to its time-sorted slot, at header index
                    // + position + 1. Example: header at 3 and segment times [10, 8, 5]; a new
                    // time of 9 gives position 1 and Items index 5.
                    if (keyValuePair.Key.SegmentName != null && keyValuePair.Key.SegmentName.Equals(segmentName))
                    {
                        EvletroTicketingOrderViewModel newViewModel = new EvletroTicketingOrderViewModel(order) { ViewModelListener = _viewModelListener };
                        int index = Items.IndexOf(keyValuePair.Key);
                        int indexInSegment = GetIndexInSegment(newViewModel, keyValuePair.Value);
                        index += indexInSegment + 1;
                        keyValuePair.Value.Insert(indexInSegment, newViewModel);
                        Items.Insert(index, newViewModel);
                        isAdded = true;
                    }
                }

                if (!isAdded)
                {
                    EvletroTicketingOrderViewModel headerViewModel = new EvletroTicketingOrderViewModel(null) { SegmentName = segmentName };

                    // Both values start at 1, the slot after a balance row. afterActiveIndex
                    // becomes the slot after the last active row. afterFutureIndex becomes the
                    // slot after the last future row, or after the last active row if there is no
                    // future segment. Example: [balance, active header, a1, a2] gives 1 + 2 + 1 =
                    // 4 for both.
                    int afterActiveIndex = 1;
                    int afterFutureIndex = 1;
                    foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                    {
                        if (ORDERSEGMENT_ACTIVE.Equals(keyValuePair.Key.SegmentName))
                        {
                            afterActiveIndex = Items.IndexOf(keyValuePair.Key) + keyValuePair.Value.Count + 1;
                            if (afterFutureIndex == 1)
                            {
                                afterFutureIndex = afterActiveIndex;
                            }
                        }
                        else if (ORDERSEGMENT_FUTURE.Equals(keyValuePair.Key.SegmentName))
                        {
                            afterFutureIndex = Items.IndexOf(keyValuePair.Key) + keyValuePair.Value.Count + 1;
                        }
                    }

                    if (ORDERSEGMENT_ACTIVE.Equals(segmentName))
                    {
                        // Active goes first, right after the balance row if there is one, clamped
                        // to Items.Count.
                        Items.Insert(Math.Min(Items.Count, (_balanceViewModel == null ? 0 : 1)), headerViewModel);
                    }
                    else if (ORDERSEGMENT_FUTURE.Equals(segmentName))
                    {
                        // Future goes after the balance row, or after the whole active segment
                        // when one exists, clamped to Items.Count.
                        int indexToInsert = (_balanceViewModel == null ? 0 : 1);
                        if (_segments.Any((it) => it.Key.SegmentName.Equals(ORDERSEGMENT_ACTIVE)))
                        {
                            indexToInsert = Math.Max(afterActiveIndex, indexToInsert);
                        }
                        if (indexToInsert > Items.Count)
                            indexToInsert = Items.Count;
                        Items.Insert(indexToInsert, headerViewModel);
                    }
                    else if (ORDERSEGMENT_RECENT.Equals(segmentName))
                    {
                        // Recent goes after the future segment (or the active one), never before
                        // the balance row, clamped to Items.Count.
                        Items.Insert(Math.Min(Math.Max(afterFutureIndex, (_balanceViewModel == null ? 0 : 1)), Items.Count), headerViewModel);
                    }
                    // For any segment name other than these three, no header is inserted, IndexOf
                    // returns -1, and the order row lands at index 0.
                    int newIndex = Items.IndexOf(headerViewModel) + 1;
                    EvletroTicketingOrderViewModel newViewModel = new EvletroTicketingOrderViewModel(order) { ViewModelListener = _viewModelListener };
                    Items.Insert(newIndex, newViewModel);
                    _segments.Add(new KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>>(headerViewModel, new List<EvletroTicketingOrderViewModel>() { newViewModel }));
                }
            }
        }

        /// <summary>
        /// Returns the first position whose ticket is strictly older, which keeps the segment
        /// newest-first. A ticket with the same time as existing ones goes after them; one older
        /// than all goes at the end. Example: for [10, 8, 5], a new 8 gets position 2.
        /// </summary>
        private int GetIndexInSegment(EvletroTicketingOrderViewModel newVM, List<EvletroTicketingOrderViewModel> segmentList)
        {
            for (int pos = 0; pos < segmentList.Count; ++pos)
            {
                if (newVM.Ticket.TransactionTime > segmentList[pos].Ticket.TransactionTime)
                {
                    return pos;
                }
            }
            return segmentList.Count;
        }

        /// <summary>
        /// Matches by the ticket's Equals, not by reference, and checks only order rows inside
        /// segments.
        /// </summary>
        private Boolean HasOrder(EvletroTicketingPurchasedTicket order)
        {
            lock (_lockobject)
            {
                foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                {
                    foreach (EvletroTicketingOrderViewModel orderVM in keyValuePair.Value)
                    {
                        if (order.Equals(orderVM.Ticket))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public EvletroTicketingOrderViewModel FindViewModelForOrder(EvletroTicketingPurchasedTicket order)
        {
            lock (_lockobject)
            {
                foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                {
                    foreach (EvletroTicketingOrderViewModel orderVM in keyValuePair.Value)
                    {
                        if (order.Equals(orderVM.Ticket))
                        {
                            return orderVM;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Replaces the balance row rather than updating it: any old row is removed and a new one
        /// is inserted at index 0. A null balance changes nothing and does not remove an existing
        /// row.
        /// </summary>
        public void SetBalanceInList(EvletroTicketingCurrentBalance evletroTicketingCurrentBalance)
        {
            lock (_lockobject)
            {
                if(evletroTicketingCurrentBalance == null)
                {
                    return;
                }
                Items.Remove(_balanceViewModel);
                _balanceViewModel = new EvletroTicketingOrderViewModel(evletroTicketingCurrentBalance) { ViewModelListener = _viewModelListener };
                Items.Insert(0, _balanceViewModel);
            }
        }

        public void Clear()
        {
            lock (_lockobject)
            {
                _segments.Clear();
                _balanceViewModel = null;
                Items.Clear();
            }
        }

        /// <summary>
        /// Counts order rows only; headers and the balance row are left out.
        /// </summary>
        public int CountOfOrders
        {
            get
            {
                lock (_lockobject)
                {
                    int result = 0;
                    foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                    {
                        result += keyValuePair.Value.Count;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Shows the separator under every row except the last one in each segment. New and
        /// replacement rows start with the separator visible, so call this after adding, removing
        /// or replacing.
        /// </summary>
        public void FixSeparatorVisibility()
        {
            lock (_lockobject)
            {
                foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                {
                    for (int i = 0; i < keyValuePair.Value.Count; i++)
                    {
                        keyValuePair.Value[i].IsSeparatorVisible = i < keyValuePair.Value.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first segment row and the first Items row whose ticket Equals the given one
        /// and removes both. With replace, the same new view model goes into both old positions; it
        /// keeps the old slot and is not re-sorted by time. If a removal empties a segment, its
        /// header stays in Items and in _segments.
        /// </summary>
        private void RemoveAndReplaceOrder(EvletroTicketingPurchasedTicket order, Boolean replace)
        {

            lock (_lockobject)
            {
                EvletroTicketingOrderViewModel newViewModel = new EvletroTicketingOrderViewModel(order) { ViewModelListener = _viewModelListener };

                EvletroTicketingOrderViewModel curViewModel = null;
                int index = -1;
                List<EvletroTicketingOrderViewModel> segment = null;

                foreach (KeyValuePair<EvletroTicketingOrderViewModel, List<EvletroTicketingOrderViewModel>> keyValuePair in _segments)
                {
                    index = -1;
                    segment = null;
                    for (int i = 0; i < keyValuePair.Value.Count; i++)
                    {
                        curViewModel = keyValuePair.Value[i];
                        if (order.Equals(curViewModel.Ticket))
                        {
                            index = i;
                            segment = keyValuePair.Value;
                            break;
                        }
                    }

                    if (segment != null)
                    {
                        segment.RemoveAt(index);
                        if (replace)
                        {
                            segment.Insert(index, newViewModel);
                        }
                        break;
                    }
                }

                curViewModel = null;
                index = -1;

                // Items is searched separately because headers sit between order rows, so an index
                // within a segment does not map directly to an index in Items.
                for (int i = 0; i < Items.Count; i++)
                {
                    curViewModel = Items[i];
                    if (order.Equals(curViewModel.Ticket))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    Items.RemoveAt(index);
                    if (replace)
                    {
                        Items.Insert(index, newViewModel);
                    }
                }
            }
        }

        public void RemoveOrder(EvletroTicketingPurchasedTicket order)
        {
            RemoveAndReplaceOrder(order, false);
        }

        /// <summary>
        /// updatedOrder must Equal the ticket it replaces, because the lookup uses Equals.
        /// </summary>
        public void ReplaceWithNewOrder(EvletroTicketingPurchasedTicket updatedOrder)
        {
            RemoveAndReplaceOrder(updatedOrder, true);
        }
    }
}
