/*
 * Represents one mode-of-transport toggle in the disruption filter bar: a tappable icon,
 * optionally captioned, whose state decides whether Filter strips non-favourite lines of the
 * listed transport codes from a collection. Every time IsActive is set, it refreshes the icon
 * through GenerateIconName. ToggleActive flips that state and reports an analytics event. GetView
 * builds a fresh wrapper grid around the shared _image and wires taps to ChangeCommand, so the
 * command has to be assigned before the view is built.
 */
using System.Collections.Generic;
using System.Text;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Disruption;
using Xamarin.Forms;
using static Xamarin.Forms.Grid;
using static Com.Evletro.Common.Extensions.AccessibilityExtension;
using Com.Evletro.Common.Analytics;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionMOTFilter : IDisruptionFilter
    {
        /// <summary>
        /// Read only in GetView, so changing it afterwards does not alter a view already built.
        /// </summary>
        public bool ShowLabel { get; set; } = true;
        private bool _isActive;
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            // Refreshing the icon here keeps the image in step with every state change, including
            // the constructor's and ToggleActive's, even before GetView runs.
            set
            {
                _isActive = value;
                _image.Source = ImageHelper.GetImageSource(GenerateIconName(), false);
            }
        }
        /// <summary>
        /// Created once per filter and reused by every GetView call, so the IsActive setter can
        /// update it without holding the wrapper.
        /// </summary>
        protected Image _image = new Image();
        /// <summary>
        /// _key selects the icon, the accessibility text and the automation ids; _filterMOTs lists
        /// the transport codes that are removed while the filter is active.
        /// </summary>
        protected int _key;
        protected string _icon;
        protected string _name;
        protected List<int> _filterMOTs;
        public Command ChangeCommand { get; set; }
        private Grid _wrapperMOT;

        public DisruptionMOTFilter(int key, List<int> filterMOTs, string name, bool isActive)
        {
            _key = key;
            _filterMOTs = filterMOTs;
            _name = name;
            // Goes through the setter so the image source is set during construction; _image
            // already exists because field initializers run first.
            IsActive = isActive;
        }

        /// <summary>
        /// IsActive means lines are being hidden, and the icon then takes the _inactive suffix. For
        /// _key 3 with IsActive true the name is disr_filter_3_inactive; with IsActive false it is
        /// disr_filter_3_active.
        /// </summary>
        protected string GenerateIconName()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("disr_filter_" + _key);
            if (!IsActive)
            {
                stringBuilder.Append("_active");
            }
            else
            {
                stringBuilder.Append("_inactive");
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// The spoken label is the mode name, a comma, then the state text immediately followed by
        /// the role text. An active filter is read as disabled, matching the icon's wording.
        /// </summary>
        private string GenerateAccesibilityName()
        {
            var motNameAccessibility = I18n.Get("Accessibility_DepartureFilter_Mot_" + _key);
            var stateKey = "DepartureFilter_Enabled";
            if (IsActive)
            {
                stateKey = "DepartureFilter_Disabled";
            }
            var state = I18n.Get(stateKey);
            var role = I18n.Get("Accessibility_Role_Button");
            return motNameAccessibility + ", " + state + role;
        }

        public void Filter(System.Collections.ObjectModel.ObservableCollection<DisruptionLineViewModel> filteredObserverableCollectionDisruptionLine)
        {
            if (IsActive)
            {
                // Walks from the end so that RemoveAt does not shift entries still to be visited.
                for (int i = filteredObserverableCollectionDisruptionLine.Count - 1; i >= 0; i--)
                {
                    DisruptionLineViewModel disruptionLineViewModel = filteredObserverableCollectionDisruptionLine[i];
                    // Favourite lines stay visible whatever their transport type.
                    if (_filterMOTs.Contains(disruptionLineViewModel.MotTypeOrCode) && !disruptionLineViewModel.IsFavourite)
                    {
                        filteredObserverableCollectionDisruptionLine.RemoveAt(i);
                    }
                }
            }
        }

        public void ToggleActive()
        {
            if (IsActive)
            {
                IsActive = false;
            }
            else
            {
                IsActive = true;
            }

            // The state is flipped even when _filterMOTs is null; only the analytics event is
            // skipped.
            if (_filterMOTs != null)
            {
                StringBuilder stringBuilder = new StringBuilder();

                // For codes 1 and 2 the suffix is _1_2, which is appended to the event name.
                _filterMOTs.ForEach(mot =>
                {
                    stringBuilder.Append("_");
                    stringBuilder.Append(mot);
                });
                // Deactivating, which shows the mode again, reports the ENABLED event, and
                // activating reports DISABLED, following the same wording as the icon.
                AnalyticsManager.Instance.TrackEvent(!IsActive ? AnalyticsEvents.REPORTS_MOT_FILTER_ENABLED + stringBuilder.ToString() : AnalyticsEvents.REPORTS_MOT_FILTER_DISABLED + stringBuilder.ToString());
            }
        }

        public virtual View GetView()
        {
            // Each call builds a new wrapper grid and places the same _image instance in it.
            _wrapperMOT = new Grid
            {
                Padding = new Thickness(0, 10, 0, 10),
                RowSpacing = 0
            };
            _wrapperMOT.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // A second auto row is added only when a caption is shown under the icon.
            if (ShowLabel)
            {
                _wrapperMOT.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            _image.Source = ImageHelper.GetImageSource(GenerateIconName(), false);
            _image.HorizontalOptions = LayoutOptions.Center;
            _image.HeightRequest = 30;
            _image.WidthRequest = 30;
            _image.SetAutomationProperties("DisruptionPage.Image.MotFilter" + _key);
            _wrapperMOT.Children.Add(_image, 0, 0);

            if (ShowLabel)
            {
                var label = new Label
                {
                    Text = I18n.Get(_name),
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = EvletroThickness.Thickness(0, 5, 0, 0)
                };

                label.SetAutomationProperties("DisruptionPage.Label.MotFilter" + _key);
                _wrapperMOT.Children.Add(label, 0, 1);
            }

            var tapGesture = new TapGestureRecognizer();
            // ChangeCommand is read at this moment, so a command assigned later does not reach
            // this recognizer.
            tapGesture.Command = this.ChangeCommand;
            _wrapperMOT.GestureRecognizers.Add(tapGesture);

            _wrapperMOT.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The accessible name reflects IsActive as it is during this call.
            _wrapperMOT.SetAutomationProperties("", GenerateAccesibilityName());

            return _wrapperMOT;
        }
    }
}
