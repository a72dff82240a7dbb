/*
 * Holds the page types that other code opens, resolved once at class load from assembly-qualified
 * names in the Com.Evletro.Common.Phone assembly. Type.GetType with a name string returns null
 * rather than throwing when the type or assembly cannot be loaded, so any field can be null at run
 * time. The fields are public and writable, so an app can replace an entry with its own page type
 * before it is used.
 */
using System;

namespace Com.Evletro.Common.Template
{
    public class PageTypes
    {
        /// <summary>
        /// The class only carries static fields; an instance holds no state.
        /// </summary>
        public PageTypes()
        {
        }

        // Page core

        public static Type TYPE_AUGMENTEDREALITYPAGE = Type.GetType("Com.Evletro.Common.Template.Page.AugmentedRealityPage, Com.Evletro.Common.Phone");
        /// <summary>
        /// Each string has the form "Namespace.Class, Assembly"; the compiler does not check it, so
        /// a renamed class or assembly needs the matching string changed here.
        /// </summary>
        public static Type TYPE_CREATEREPORTPAGE = Type.GetType("Com.Evletro.Common.Template.Page.CreateReportPage, Com.Evletro.Common.Phone");
        public static Type TYPE_DATETIMEPICKERPAGE = Type.GetType("Com.Evletro.Common.Template.Page.DateTimePickerPage, Com.Evletro.Common.Phone");
        public static Type TYPE_DEPARTUREPAGE = Type.GetType("Com.Evletro.Common.Template.Page.DeparturePage, Com.Evletro.Common.Phone");
        public static Type TYPE_DISRUPTIONPAGE = Type.GetType("Com.Evletro.Common.Template.Page.DisruptionPage, Com.Evletro.Common.Phone");
        public static Type TYPE_DISRUPTIONDETAILSPAGE = Type.GetType("Com.Evletro.Common.Template.Page.DisruptionDetailsPage, Com.Evletro.Common.Phone");
        public static Type TYPE_INFOPAGE = Type.GetType("Com.Evletro.Common.Template.Page.InfoPage, Com.Evletro.Common.Phone");
        public static Type TYPE_LINESPAGE = Type.GetType("Com.Evletro.Common.Template.Page.LinesPage, Com.Evletro.Common.Phone");
        public static Type TYPE_MAPDETAILPAGE = Type.GetType("Com.Evletro.Common.Template.Page.MapDetailPage, Com.Evletro.Common.Phone");
        /// <summary>
        /// Resolves the class NetworkPlansPage, whose name differs from the field's.
        /// </summary>
        public static Type TYPE_NETWORKPLANPAGE = Type.GetType("Com.Evletro.Common.Template.Page.NetworkPlansPage, Com.Evletro.Common.Phone");
        public static Type TYPE_SETTINGSPAGE = Type.GetType("Com.Evletro.Common.Template.Page.SettingsPage, Com.Evletro.Common.Phone");
        public static Type TYPE_SOCIALMEDIAPAGE = Type.GetType("Com.Evletro.Common.Template.Page.SocialMediaPage, Com.Evletro.Common.Phone");
        public static Type TYPE_STOPFINDERPAGE = Type.GetType("Com.Evletro.Common.Template.Page.StopFinderPage, Com.Evletro.Common.Phone");
        public static Type TYPE_TRIPPAGE = Type.GetType("Com.Evletro.Common.Template.Page.TripPage, Com.Evletro.Common.Phone");


        // Ticketing
        public static Type TYPE_TICKETLISTPAGE = Type.GetType("Com.Evletro.Common.Template.Page.TicketListPage, Com.Evletro.Common.Phone");
        /// <summary>
        /// Has no default page; stays null unless code assigns a type.
        /// </summary>
        public static Type TYPE_TICKETINFOPAGE = null;
        public static Type TYPE_TICKETLISTPLAINPAGE = Type.GetType("Com.Evletro.Common.Template.Page.TicketListPlainPage, Com.Evletro.Common.Phone");

        // Log
        public static Type TYPE_LOGPAGE = Type.GetType("Com.Evletro.Common.Template.Page.LogPage, Com.Evletro.Common.Phone");
    }
}
