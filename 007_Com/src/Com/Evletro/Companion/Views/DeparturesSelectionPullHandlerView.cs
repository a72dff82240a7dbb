/*
 * Configures the shared history selection pull-handler in departures mode through the base
 * constructor, and exposes index constants for the map tab (0) and the odvs tab (1).
 */
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    public class DeparturesSelectionPullHandlerView : HistorySelectionPullHandlerView
    {
        public static readonly int MAP = 0;
        public static readonly int ODVS = 1;

        public DeparturesSelectionPullHandlerView() : base(MODE_DEPARTURES)
        {
        }
    }
}
