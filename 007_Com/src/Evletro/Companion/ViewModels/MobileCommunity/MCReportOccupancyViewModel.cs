using System.Windows.Input;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.MobileCommunity
{
    /// <summary>
    /// The occupancy a rider reports for a departure or a leg of a trip. The slider stops at 15,
    /// 50 and 85 for low, medium and high; the report goes to the community server and the page
    /// closes when it was taken; the reports are then polled again so that it shows.
    /// </summary>
    public class MCReportOccupancyViewModel : ViewModel, IMobileCommunityListener
    {
        private readonly MobileCommunityHelper _helper;
        private double _sliderValue = 15.0d;
        private string _resultText;

        public MCReportOccupancyViewModel(TripEvent tripEvent)
        {
            _helper = new MobileCommunityHelper(tripEvent, this);
            ReportCommand = new Command(() => _helper.SendOccupancyReport(Occupancy));
        }

        public MCReportOccupancyViewModel(Departure departure)
        {
            _helper = new MobileCommunityHelper(departure, this);
            ReportCommand = new Command(() => _helper.SendOccupancyReport(Occupancy));
        }

        public ICommand ReportCommand { get; private set; }

        public double SliderValue
        {
            get { return _sliderValue; }
            set
            {
                _sliderValue = value;
                _resultText = null;
                OnPropertyChanged(nameof(SliderValue));
                OnPropertyChanged(nameof(InfoText));
            }
        }

        public Occupancy Occupancy
        {
            get { return SliderValue <= 33 ? Occupancy.LOW : SliderValue >= 66 ? Occupancy.HIGH : Occupancy.MEDIUM; }
        }

        /// <summary>
        /// Explains the chosen level, or tells how sending the report went.
        /// </summary>
        public string InfoText
        {
            get { return _resultText ?? I18n.Get("MobileCommunity_Occupancy_Info_" + Occupancy); }
        }

        public void CreateReport(CreateReportParameter createReportAction)
        {
        }

        public void ShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            new DefaultPageController().ShowPleaseWait(cancelledHandler);
        }

        public void HidePleaseWait()
        {
            new DefaultPageController().HidePleaseWait();
        }

        public void TriggerLocationError(MobileCommunityHelper.MobileCommunityLocationError locationError)
        {
            ShowResult(I18n.Get("MobileCommunity_LocationError_" + locationError));
        }

        public void ReportSentSuccessfull()
        {
            ShowResult(I18n.Get("MobileCommunity_RatingSent"));
            AddInfoManager.Instance.PollMobileCommunity();
            MainThreadHelper.InvokeOnMainThread(() => NavigationManager.Instance.PopAsync());
        }

        public void ReportSentFailed(string errorMessage)
        {
            ShowResult(string.IsNullOrEmpty(errorMessage) ? I18n.Get("MobileCommunity_RatingFailed") : errorMessage);
        }

        private void ShowResult(string text)
        {
            _resultText = text;
            OnPropertyChanged(nameof(InfoText));
        }
    }
}
