/*
 * A filter with a mode number shows that mode's icon, dimmed while inactive when a dimmed icon
 * exists, and a tap toggles IsActive and reports the new state. The NO_MOT filter shows a filter
 * icon and two summary lines built from the whitelists held in GlobalDataManager. IsActive raises
 * change notices for the properties computed from it, so bound icons and accessibility text
 * follow. Equality rests on Mot alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// A filter above the departures: either one means of transport that is switched on and off
    /// by a tap (sent to the listener as a FILTER command), or, without a mode, the summary of the
    /// chosen line and platform filters.
    /// </summary>
    public class DepartureFilterViewModel : ViewModel
    {
        /// <summary>
        /// Marks the summary filter, which ignores taps.
        /// </summary>
        public const int NO_MOT = -1;

        /// <summary>
        /// New filters start active.
        /// </summary>
        private bool _isActive = true;
        private Command _viewClickCommand;

        public DepartureFilterViewModel() : this(NO_MOT)
        {
        }

        public DepartureFilterViewModel(int mot)
        {
            Mot = mot;
        }

        public int Mot { get; private set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Notifies even when the value is unchanged.
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(FilterImageSource));
                OnPropertyChanged(nameof(AccessibilityName));
            }
        }

        public ImageSource FilterImageSource
        {
            get
            {
                if (Mot == NO_MOT)
                {
                    return ImageHelper.GetImageSource("toolbar_filter");
                }
                string inactiveIcon = "mot_" + Mot + "_inactive";
                // Example: Mot 3 while inactive uses mot_3_inactive if that icon exists, and
                // otherwise mot_3 as when active.
                return ImageHelper.GetImageSource(!IsActive && ImageHelper.IconExists(inactiveIcon) ? inactiveIcon : "mot_" + Mot);
            }
        }

        public string SelectedLinesFilter
        {
            get { return I18n.Get("Lines") + ": " + WhiteListText(Keys.DepartureFilterWhiteListLines); }
        }

        public string SelectedPlatformsFilter
        {
            get { return I18n.Get("Platforms") + ": " + WhiteListText(Keys.DepartureFilterWhiteListPlatforms); }
        }

        public string AccessibilityName
        {
            get
            {
                if (Mot == NO_MOT)
                {
                    return SelectedLinesFilter + ", " + SelectedPlatformsFilter;
                }
                return I18n.Get("Accessibility_MOT_" + Mot) + ", " + I18n.Get(IsActive ? "Accessibility_Active" : "Accessibility_Inactive");
            }
        }

        /// <summary>
        /// Switches the mode and tells the listener which mode is now on or off.
        /// </summary>
        public ICommand ViewClickCommand
        {
            get
            {
                if (_viewClickCommand == null)
                {
                    // Created on first read and cached, so later reads return the same command.
                    _viewClickCommand = new Command(() =>
                    {
                        if (Mot == NO_MOT)
                        {
                            return;
                        }
                        // Toggled before the command is built, so VALUE carries the new state;
                        // without a listener the filter still toggles, but no command is sent.
                        IsActive = !IsActive;
                        if (ViewModelListener != null)
                        {
                            var command = new EvletroCommand(EvletroCommandAction.FILTER);
                            command.SetParameter(EvletroCommandParameter.TYPE, Mot);
                            command.SetParameter(EvletroCommandParameter.VALUE, IsActive);
                            ViewModelListener.OnCommandTriggered(this, command);
                        }
                    });
                }
                return _viewClickCommand;
            }
        }

        /// <summary>
        /// Filters of the same mode are equal, so a mode gets one filter only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DepartureFilterViewModel other && other.Mot == Mot;
        }

        public override int GetHashCode()
        {
            // Uses the same basis as Equals, so sets and dictionaries treat two filters of one
            // mode as one key.
            return Mot.GetHashCode();
        }

        private static string WhiteListText(string key)
        {
            var whiteList = GlobalDataManager.Instance.GetGlobalValue(key) as Dictionary<string, string>;
            // A missing value, or one that is not a string dictionary, gives empty text such as
            // "Lines: "; repeated values are listed once, so U1, U1, S2 appear as U1 and S2.
            return whiteList == null ? "" : string.Join(", ", whiteList.Values.Distinct());
        }
    }
}
