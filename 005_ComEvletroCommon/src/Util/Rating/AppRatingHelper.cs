/*
 * Decides whether to ask the user for an app rating and shows that request, using a RatingConfig
 * for the decision and saving the user's answer back into it. On iOS the platform review prompt is
 * requested at once. Elsewhere an alert is built from the config's resource keys, with up to three
 * localized buttons. Each outcome is tracked as an analytics event.
 */
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Rating
{
    public class AppRatingHelper
    {
        public RatingConfig Config;

        public AppRatingHelper(RatingConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Loads the saved config. When none was saved, the default config has RemoteEnabled false,
        /// so ShouldShowDialog returns false.
        /// </summary>
        public AppRatingHelper() : this(RatingConfig.SavedInstance())
        {
        }

        public void ShowDialog()
        {
            if(!Config.ShouldShowDialog())
            {
                return;
            }

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.APPRATING_DIALOG_PRESENTED);

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // RequestReview sets HasMadeAReview and saves, and then the flag is reset and
                // saved again. As a result, on iOS the prompt can return after WaitStarts further
                // starts.
                RequestReview();
                Config.HasMadeAReview = false;
                Config.Save();
                return;
            }

            AlertDialog dialog = new AlertDialog()
            {
                Title = I18n.I18n.Get(Config.Title),
                Message = I18n.I18n.Get(Config.Message)
            };

            if(!string.IsNullOrEmpty(Config.NowTitle))
            {
                dialog.Actions.Add(new AlertDialog.Action(I18n.I18n.Get(Config.NowTitle), AlertDialog.Type.Positiv, RequestReview));
            }

            if (!string.IsNullOrEmpty(Config.LaterTitle))
            {
                dialog.Actions.Add(new AlertDialog.Action(I18n.I18n.Get(Config.LaterTitle), AlertDialog.Type.Neutral, RequestLater));
            }

            if (!string.IsNullOrEmpty(Config.NeverTitle))
            {
                dialog.Actions.Add(new AlertDialog.Action(I18n.I18n.Get(Config.NeverTitle), AlertDialog.Type.Negativ, RequestNotNow));
            }
            dialog.Show();
        }

        private void RequestReview()
        {
            IRequestRating requestRating = DependencyService.Get<IRequestRating>(DependencyFetchTarget.NewInstance);
            if (requestRating != null)
            {
                requestRating.RequestRating();
            }
            Config.HasMadeAReview = true;
            Config.Save();

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.APPRATING_USER_SELECTION_NOW);
        }

        private void RequestLater()
        {
            // Only logs the choice. ShouldShowDialog has already reset the start counter, so the
            // next prompt waits another WaitStarts starts.
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.APPRATING_USER_SELECTION_LATER);
        }

        private void RequestNotNow()
        { 
            Config.HasMadeAReview = true;
            Config.Save();

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.APPRATING_USER_SELECTION_NEVER);
        }
    }
}
