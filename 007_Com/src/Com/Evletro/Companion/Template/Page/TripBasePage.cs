/*
 * Abstract base for trip-planning pages that keeps a trip's origin, destination and via points in
 * step across the TripPageController, the header view and the profile's last-selected trip. Values
 * picked on a stop finder page arrive through GlobalDataManager under the usage-type keys.
 * FillOdvInformation copies them in, falling back to profile history when allowed, and
 * HasOdvInformationChanged compares them with the controller's current values. Click handlers push
 * stop finder or settings pages, while subclasses supply trip calculation, the return trip and the
 * header view, which is never assigned here yet is dereferenced by the lifecycle and setter
 * methods.
 */
using System;
using System.Collections.Generic;

using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public abstract class TripBasePage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Created once per page and never replaced; the constructor registers this page as its
        /// listener.
        /// </summary>
        private readonly StopFinderPageController _StopfinderPageController = new StopFinderPageController(false) { UsageType = StopFinderPageController.USAGETYPE_ORIGIN_OR_DESTINATION };
        public StopFinderPageController StopFinderPageController
        {
            get
            {
                return _StopfinderPageController;
            }
        }
        public TripPageController TripPageController { get; private set; }

        protected TripPageHeaderView _tripPageHeaderView;
     
        /// <summary>
        /// Binding to itself lets XAML bindings reach both controllers; the trip controller gets
        /// the page both as listener and as a back-reference.
        /// </summary>
        public TripBasePage()
        {
            BindingContext = this;
            
            StopFinderPageController.ControllerListener = this;

            TripPageController = TripPageController.CreateInstance();
            TripPageController.ControllerListener = this;
            TripPageController.TripPage = this;
        }

        /// <summary>
        /// Any global key that is present sets hasValue, even if its value is null, which turns off
        /// the history fallback.
        /// </summary>
        public void FillOdvInformation()
        {
            bool hasValue = false;

            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN))
            {
                hasValue = true;
                Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
               
                SetOrigin(odv);
            }

            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION))
            {
                hasValue = true;
                Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);

                SetDestination(odv);
            }

            List<ViaPoint> vias = null;
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_VIA))
            {
                hasValue = true;
                vias = (List<ViaPoint>)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_VIA);
            }

            // History is used only when no global key exists, history defaults are enabled and
            // automatic calculation is off. For example, with no globals, history origin A and no
            // history destination, only the origin is set and the destination keeps its current
            // value.
            if (!hasValue && AppConfig.Instance.TripCalculation_TryToUseHistoryAsDefault
                          && !AppConfig.Instance.TripCalculation_StartAutomatically)
            {
                Odv origin = ProfileManager.Instance.GetLastSelectedTripOrigin();
                Odv destination = ProfileManager.Instance.GetLastSelectedTripDestination();
                List<ViaPoint> viasFromHistory = ProfileManager.Instance.GetLastSelectedTripVias();

                if (origin != null)
                {
                    SetOrigin(origin);
                }

                if (destination != null)
                {
                    SetDestination(destination);
                }

                // An empty history list is ignored, so vias stays null.
                if (viasFromHistory != null && viasFromHistory.Count > 0)
                {
                    vias = viasFromHistory;
                }
            }

            // Always called, even with null, so the via state is refreshed through SetVias' reset
            // path when no vias were found.
            SetVias(vias);
        }

        /// <summary>
        /// Compares only keys that are present with non-null values; a missing or null key counts
        /// as unchanged. Returns true at the first difference found.
        /// </summary>
        protected bool HasOdvInformationChanged()
        {
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN) 
                && GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN) != null)
            {
                if (!((Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN)).Equals(TripPageController.CurrentOrigin))
                {
                    return true;
                }
                
            }

            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION) 
                && GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION) != null)
            {
                if (!((Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION)).Equals(TripPageController.CurrentDestination))
                {
                    return true;
                }
            }

            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_VIA)
                && GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_VIA) != null)
            {
                List<ViaPoint> vias = (List<ViaPoint>)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_VIA);

                // Vias are compared in order, so global [A, B] against current [B, A] differs at
                // index 0 and returns true.
                if (TripPageController.CurrentVias == null || vias.Count != TripPageController.CurrentVias.Count)
                {
                    return true;
                }
                else
                {
                    for (int i = 0; i < vias.Count; ++i)
                    {
                        if (!vias[i].Equals(TripPageController.CurrentVias[i]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        protected abstract void InitControls();

        /// <summary>
        /// Clears only the controller's origin and destination; header, profile and vias keep their
        /// values.
        /// </summary>
        protected void Clear_Click(object sender, EventArgs e)
        {
            TripPageController.CurrentOrigin = null;
            TripPageController.CurrentDestination = null;
        }

        protected void DestinationInput_Click(object sender, EventArgs e)
        {
            // The second argument animates the push only on iOS.
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_DESTINATION), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
        }

        protected void OriginInput_Click(object sender, EventArgs args)
        {
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_ORIGIN), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
        }

        protected void OriginInputCurrentPosition_Click(object sender, EventArgs args)
        {
            StopFinderPageController.ResolveCurrentEvletroPosition();
        }

        /// <summary>
        /// Drops any excluded line from the global flag, the controller and the header before
        /// recalculating; the boolean result of the calculation is not used.
        /// </summary>
        protected void Refresh_Click(object sender, EventArgs e)
        {
            AnalyticsManager.Instance.TrackEvent(Common.Analytics.AnalyticsEvents.TRIPRESULTPAGE_REFRESH_CLICKED);
            GlobalDataManager.Instance.RemoveGlobalValue(Common.EvletroEventArgs.EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE);
            TripPageController.ExcludedLine = null;
            _tripPageHeaderView.ChangedSettingsView.UpdateExcludedLine(null);
            TryToCalculateTrip();
        }

        protected void ReturnTrip_Click(object sender, EventArgs e)
        {
            ReturnTrip();
        }

        protected void ViaInput_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_VIA), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
        }

        public abstract void OnCommandTriggered(PageController source, EvletroCommand cmd);

        #region OverrideMethods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _tripPageHeaderView.HandleOnAppearing();
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
        }

        /// <summary>
        /// Coming back from MapDetailPage leaves the header untouched.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            if (mode.Equals(NavigationMode.Back) && previousPageType.Equals(typeof(MapDetailPage)))
            {
                return;
            }

            _tripPageHeaderView.UpdateTime();

            // On any mode other than New, the via row is reset unless a via value is still waiting
            // in the global store.
            if (!mode.Equals(NavigationMode.New) 
                && !GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_VIA))
            {
                _tripPageHeaderView.ResetVia();
            }
        }

        /// <summary>
        /// Updates controller, profile history and header in that order, so the next history
        /// fallback sees this value.
        /// </summary>
        protected void SetDestination(Odv odv)
        {
            TripPageController.CurrentDestination = odv;

            ProfileManager.Instance.UpdateLastSelectedTripDestination(odv);

            _tripPageHeaderView.SetDestination(odv);
        }

        protected void SetOrigin(Odv odv)
        {
            TripPageController.CurrentOrigin = odv;

            ProfileManager.Instance.UpdateLastSelectedTripOrigin(odv);

            _tripPageHeaderView.SetOrigin(odv);
        }

        /// <summary>
        /// The header's return value decides the outcome: true hands the list to the controller,
        /// false resets the controller's vias and hides the via row. Profile history is updated
        /// with the given list in both cases, including null.
        /// </summary>
        protected void SetVias(List<ViaPoint> vias)
        {
            bool hasChanged = _tripPageHeaderView.SetVias(vias);

            ProfileManager.Instance.UpdateLastSelectedTripVias(vias);

            if (hasChanged)
            {
                TripPageController.CurrentVias = vias;
            }
            else
            {
                TripPageController.ResetVias();
                _tripPageHeaderView.IsViaShown = false;
            }
        }

        #endregion

        #region ChangedSettingsMethods

        /// <summary>
        /// Uses the same iOS-only push animation as the stop finder inputs.
        /// </summary>
        protected void ChangedSettingsView_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
        }

        protected abstract void ReturnTrip();

        /// <summary>
        /// Invoked by Refresh_Click after the excluded line has been cleared.
        /// </summary>
        protected abstract bool TryToCalculateTrip();

        #endregion

    }
}
