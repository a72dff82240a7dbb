/*
 * Specialises the history pull-handler view for trips by passing MODE_TRIPS to the base
 * constructor, and CreateInstance builds whatever type TEMPLATE_TYPE currently holds.
 */
using System;
using System.Collections.Concurrent;
using Com.Evletro.Efa;

namespace Com.Evletro.Companion.Views
{
    public class TripSelectionPullHandlerView : HistorySelectionPullHandlerView
    {
        public static System.Type TEMPLATE_TYPE = typeof(TripSelectionPullHandlerView);
        public new static TripSelectionPullHandlerView CreateInstance()
        {
            return (TripSelectionPullHandlerView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

		public static readonly int MAP = 0;
		public static readonly int CONNECTIONS = 1;
		public static readonly int ODVS= 2;

		public TripSelectionPullHandlerView() : base(MODE_TRIPS)
		{
		}
	}
}
