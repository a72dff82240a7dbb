/*
 * Shows a stop's upcoming departures in a bottom panel, or an error assistant with retry actions
 * when none arrive. The constructor starts a departure request through a DepartureHelper that
 * calls back into this view. Each OnNewDeparture call appends to _departureList, and
 * OnDepartureRequestFinished then either builds one DepartureView per collected departure or swaps
 * the panel content for an error view. Each departure's view model reports back through
 * OnCommandTriggered, where selecting an item opens a map detail page for that departure.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Efa.Views.Departures;
using Com.Evletro.Companion.ViewModels.Departures;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Evletro.Companion.Efa.Views.Point;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class BottomDepartureContentView : BottomBaseContentView, DepartureHelper.DepartureListener, ViewModelListener
    {
        /// <summary>
        /// Holds the error assistant; once built it replaces _contentLayout as the panel's Content.
        /// </summary>
        Xamarin.Forms.ContentView _errorAssistentView;
        /// <summary>
        /// Filled by OnNewDeparture callbacks; OnDepartureRequestFinished reads this list, not the
        /// list it is passed.
        /// </summary>
        private List<Departure> _departureList;
        private DepartureHelper _departureHelper;

        public BottomDepartureContentView(Odv odv) : base(odv)
        {
            // The layout is set as Content before the request starts, so departures arriving later
            // land in a panel that is already shown.
            InitLayout();
            StartDepartureRequest();
        }

        void StartDepartureRequest()
        {
            // The list must exist before the helper is created, because OnNewDeparture appends to
            // it without a null check.
            _departureList = new List<Departure>();
            _departureHelper = new DepartureHelper(this);
            _departureHelper.RequestDeparturesWithoutAssignedStops(_odv, -1, false, 10, null, null);
        }


        void InitLayout()
        {
            base.Content = _contentLayout;
        }

        void InitContent(List<Departure> departureList)
        {
            // With a null list the panel keeps whatever it already shows.
            if(departureList == null)
            {
                return;
            }

            List<DepartureView> departureViews = new List<DepartureView>();

            // The views are created and attached inside the main-thread delegate, after which a
            // 50-unit spacer follows the last departure.
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                foreach (Departure d in departureList)
                {
                    DepartureView departureView = DepartureView.CreateInstance();
                    DepartureViewModel departureViewModel =
                        DepartureViewModel.CreateInstance(DepartureViewType.DepartureView, d);
                    departureViewModel.ViewModelListener = this;
                    departureView.BindingContext = departureViewModel;
                    departureViews.Add(departureView);
                }

                foreach (DepartureView view in departureViews)
                {
                    _contentLayout.Children.Add(view);
                }

                _contentLayout.Children.Add(new BoxView { HeightRequest = 50 });
                base.Content = _contentLayout;
            });
        }

        /// <summary>
        /// Errors from the helper are not handled here; only OnDepartureRequestFinished brings up
        /// the error assistant.
        /// </summary>
        public void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters = default)
        {
        }

        /// <summary>
        /// Returns a closure so the error assistant can repeat the constructor's request later on
        /// the same helper.
        /// </summary>
        protected Action ReRequestDepartures()
        {
            return () =>
            {
                _departureHelper.RequestDeparturesWithoutAssignedStops(_odv, -1, false, 10, null, null);
            };
        }

        protected Action ReRequestDeparturesWithAllMOTs()
        {
            return () =>
            {
                _departureHelper.RequestDeparturesWithAllMOTs();
            };
        }

        public void OnDepartureRequestFinished(Odv departurePoint, List<Departure> depatures)
        {

            // Success needs the finished point to equal this panel's _odv and at least one
            // collected departure; results for another stop, or zero departures, lead to the error
            // assistant.
            if (departurePoint != null && departurePoint.Equals(_odv) && _departureList != null && _departureList.Count > 0)
            {
                InitContent(_departureList);
            }
            else
            {
                ErrorAssistantParameters errorAssistantParameters = new ErrorAssistantParameters
                {
                    Header = I18n.Get("Error_NoDepartures_Header"),
                    Description = I18n.Get("Error_NoDepartures_Description"),
                    Actions = new List<Action>(),
                    ActionLabels = new List<string>()
                };
                // Labels and actions are appended in pairs, so ActionLabels[i] names Actions[i].
                errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                errorAssistantParameters.Actions.Add(ReRequestDepartures());
                // When the helper reports excluded MOTs, a second pair is added: Retry at index 0
                // and RetryWithAllMOTs at index 1, and the description is replaced by the
                // MOT-specific text.
                if (_departureHelper.AreMOTsExcluded())
                {
                    errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithAllMOTs"));
                    errorAssistantParameters.Actions.Add(ReRequestDeparturesWithAllMOTs());
                    errorAssistantParameters.Description = I18n.Get("Error_NoDepartures_MOTsRestrictedDescription");
                }
                showErrorAssistant(errorAssistantParameters);
            }
        }

        private void showErrorAssistant(ErrorAssistantParameters errorAssistantParameters)
        {
            // Whichever button is pressed, the page is popped if GoBackAfterButtonClick is set,
            // with animation only on iOS.
            errorAssistantParameters.AnyButtonClickedAction = async () =>
            {
                if (errorAssistantParameters.GoBackAfterButtonClick)
                {
                    await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
                }
            };
            // The calling thread blocks on this event until the main-thread delegate has swapped
            // in the error view and queued speech.
            System.Threading.EventWaitHandle Wait = new System.Threading.AutoResetEvent(false);
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                _errorAssistentView = new ContentView();
                _errorAssistentView.Content = ErrorAssistant.GenerateErrorAssistantView(errorAssistantParameters);
                _errorAssistentView.IsVisible = true;
                _errorAssistentView.ForceLayout();
                Content = _errorAssistentView;
                // The header is read first and the description after it, for accessibility.
                TextToSpeechManager.Instance.ReadTextForAccessibility(errorAssistantParameters.Header);
                TextToSpeechManager.Instance.ReadTextForAccessibility(errorAssistantParameters.Description);
                Wait.Set();
            });
            Wait.WaitOne();
        }
        
        public void OnNewDeparture(Departure dep, Odv departurePoint)
        {
            _departureList.Add(dep);
        }

        public void OnNearbyStopsDetermined(List<Odv> stops)
        {
        }

        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            // Only ITEM_SELECTED is handled; the departure passed as a command parameter becomes
            // the argument of the map detail page.
            if(cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                Departure departure = (Departure) cmd.GetParameter(EvletroCommandParameter.DEPARTURE);
                NavigationManager.Instance.PushPageTypeAsync(MapDetailPage.TEMPLATE_TYPE, new object[] { departure }, true);
            }
        }
    }
}
