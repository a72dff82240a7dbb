/*
 * Shows a single content area that the controller fills through commands, either with a
 * vehicle-station detail view or with an error assistant. The controller is created in the
 * constructor from sharingRefId with this page as its listener, and each command replaces the
 * whole content.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Views.ModeSharing;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Util;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class ModeSharingVehicleSelectionPage : EvletroAnchorPage, PageControllerListener
    {
        private Xamarin.Forms.ContentView _pageContent;
        private ModeSharingBookingSelectionPageController _pageController;

        public ModeSharingVehicleSelectionPage(string sharingRefId)
        {
            InitializeComponent();

            _analyticsPageName = "ModeSharingBookingSelectionPage";
            Title = Com.Evletro.Common.I18n.I18n.Get("Title_ModeSharingBookingSelectionPage");

            // Passing this page as the listener routes the controller's commands to
            // OnCommandTriggered.
            _pageController = ModeSharingBookingSelectionPageController.CreateInstance(sharingRefId, this);
        }

        protected override Xamarin.Forms.View CreatePageLayout()
        {
            _pageContent = new Xamarin.Forms.ContentView()
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // The content view is the whole page layout, and it stays empty until a command fills
            // it.
            return _pageContent;
        }

        private void SetPageContent(Xamarin.Forms.View view)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _pageContent.Content = view;
            });
        }

        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE_VEHICLE_STATION))
            {
                // The cast assumes every UPDATE_VEHICLE_STATION command carries an ODV parameter.
                Odv odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                SetPageContent(SharingVehicleStationDetailView.CreateInstance(odv, true));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
            {
                // The error assistant replaces any station detail shown before it.
                ErrorAssistantParameters parameters = (ErrorAssistantParameters)cmd.GetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER);
                SetPageContent(ErrorAssistant.GenerateErrorAssistantView(parameters));
            }
        }
    }
}
