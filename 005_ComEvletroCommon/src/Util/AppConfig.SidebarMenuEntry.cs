using System;
using System.Threading.Tasks;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Util
{
    public abstract partial class AppConfig
    {
        /// <summary>
        /// One entry of the sidebar: the section tag, the page it opens, an optional condition
        /// for showing it and an optional bundle handed to the page.
        /// </summary>
        public class SidebarMenuEntry
        {
            #region Tags
            public const string AST_BOOKING = Keys.SidebarMenuEntry.AST_BOOKING;
            public const string AUGMENTEDREALITY = Keys.SidebarMenuEntry.AUGMENTEDREALITY;
            public const string DEPARTURES = Keys.SidebarMenuEntry.DEPARTURES;
            public const string DISRUPTIONS = Keys.SidebarMenuEntry.DISRUPTIONS;
            public const string INFO = Keys.SidebarMenuEntry.INFO;
            public const string SETTINGS = Keys.SidebarMenuEntry.SETTINGS;
            public const string TRIPS = Keys.SidebarMenuEntry.TRIPS;
            public const string TICKETSHOP = Keys.SidebarMenuEntry.TICKETSHOP;
            public const string EXTERNALTICKETSHOP = Keys.SidebarMenuEntry.EXTERNALTICKETSHOP;
            public const string LASTUSED = Keys.SidebarMenuEntry.LASTUSED;
            public const string LINES = Keys.SidebarMenuEntry.LINES;
            public const string PERSONAL_AREA_MANAGEMENT = Keys.SidebarMenuEntry.PERSONAL_AREA_MANAGEMENT;
            public const string NETWORKPLANS = Keys.SidebarMenuEntry.NETWORKPLANS;
            public const string SIDEBAR = Keys.SidebarMenuEntry.SIDEBAR;
            public const string NAVIGATION = Keys.SidebarMenuEntry.NAVIGATION;
            public const string TRIPS_MAP = "TripsMap";
            public const string INTERACTIVEMAP = "InteractiveMap";
            public const string FEEDBACK = "Feedback";
            public const string PARKING = "Parking";
            public const string MODE_SHARING_OVERVIEW = "ModeSharingOverview";
            public const string DRAGANDDROP = "DragAndDrop";
            public const string SERVERSELECTION = "ServerSelection";
            public const string INFOCENTER = "InfoCenter";
            public const string EXTERNAL_APP = "ExternalApp";
            #endregion

            private readonly Func<bool> _conditionToShow;

            public string Key { get; private set; }

            public Type PageType { get; private set; }

            public EvletroBundle Bundle { get; private set; }

            public SidebarMenuEntry(string key, Type pageType, Func<bool> conditionToShow = null, EvletroBundle bundle = null)
            {
                Key = key;
                PageType = pageType;
                _conditionToShow = conditionToShow;
                Bundle = bundle;
            }

            /// <summary>
            /// An entry without a condition is always shown.
            /// </summary>
            public bool HasMetConditionToShow()
            {
                return _conditionToShow == null || _conditionToShow();
            }

            /// <summary>
            /// Called before the entry's section opens; entries with a hint override it.
            /// </summary>
            public virtual Task ShowHintOnSelection()
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// An additional web page; the bundle holds its URLs by language under Keys.URL_KEY.
        /// </summary>
        public class AdditionalPageSidebarMenuEntry : SidebarMenuEntry
        {
            public bool OpenExternally { get; private set; }

            public AdditionalPageSidebarMenuEntry(string key, Type pageType, EvletroBundle bundle, bool openExternally) : base(key, pageType, null, bundle)
            {
                OpenExternally = openExternally;
            }
        }

        /// <summary>
        /// A web page opened in the in-app browser; the bundle holds its URLs by language.
        /// </summary>
        public class ModalBrowserSidebarMenuEntry : SidebarMenuEntry
        {
            public ModalBrowserSidebarMenuEntry(string key, EvletroBundle bundle) : base(key, null, null, bundle)
            {
            }
        }

        /// <summary>
        /// Opens another app, or its store page when it is not installed.
        /// </summary>
        public class ExternalAppSidebarMenuEntry : SidebarMenuEntry
        {
            public string IntentAction { get; private set; }
            public string PackageName { get; private set; }
            public string AppStoreLink { get; private set; }
            public string AppNameIOS { get; private set; }

            public ExternalAppSidebarMenuEntry(string intentAction, string packageName, string appStoreLink, string appNameIOS) : base(EXTERNAL_APP, null)
            {
                IntentAction = intentAction;
                PackageName = packageName;
                AppStoreLink = appStoreLink;
                AppNameIOS = appNameIOS;
            }
        }

        /// <summary>
        /// Opens the mail app with a prepared mail.
        /// </summary>
        public class SendEmailSidebarMenuEntry : SidebarMenuEntry
        {
            public string Address { get; private set; }
            public string Subject { get; private set; }
            public string Content { get; private set; }

            public SendEmailSidebarMenuEntry(string key, string address, string subject, string content) : base(key, null)
            {
                Address = address;
                Subject = subject;
                Content = content;
            }
        }
    }
}
