/*
 * Shows a feedback form and, once it reports a send, swaps in a success view. The swap happens in
 * OnAppearing, not at send time. A flag set by the form's send event links the two steps. The
 * success view's leave-feedback action clears the flag and builds a fresh form. Navigating away
 * also clears the flag, so the success view appears only if OnAppearing runs before the page is
 * left.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Views.Feedback;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using System;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Template.Page
{
    public class FeedbackPage : EvletroAnchorPage, PageControllerListener
    {
        private Boolean _feedbackSend = false;
        private ContentView _pageContent;
        private FeedbackView _feedbackView;

        public void OnCommandTriggered(Com.Evletro.Common.Page.PageController source, EvletroCommand cmd)
        {
        }

        protected override View CreatePageLayout()
        {
            Title = I18n.Get("Title_FeedbackPage");
            
            _pageContent = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            InitFeedbackView();
            _pageContent.Content = _feedbackView;

            return _pageContent;
        }

        /// <summary>
        /// Inits the feedback view.
        /// </summary>
        private void InitFeedbackView()
        {
            _feedbackView = new FeedbackView();
            // Each call builds a new form and subscribes to it, so the form that was shown before
            // is replaced rather than reset.
            _feedbackView.FeedbackSendTriggered += (s, e) =>
            {
                _feedbackSend = true;
            };
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_feedbackSend)
            {
                // Delete images
                var feedbackSuccesfullView = new FeedbackSendSuccesfullView();
                // The handler runs on the main thread because it changes the page content and
                // rebuilds the form.
                feedbackSuccesfullView.LeaveFeedbackTriggered += (s, e) =>
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        _feedbackSend = false;
                        InitFeedbackView();
                        _pageContent.Content = _feedbackView;
                    });

                };
                _pageContent.Content = feedbackSuccesfullView;
                // Deletion runs on the form that was just replaced, after the success view has
                // taken over the content.
                _feedbackView.DeleteImageAdministrationFiles();
            }
        }

        /// <inheritdoc />
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            _feedbackSend = false;
        }
    }
}
