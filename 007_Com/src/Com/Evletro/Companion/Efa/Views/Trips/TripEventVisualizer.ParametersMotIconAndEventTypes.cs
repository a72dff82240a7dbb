using System;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views;
using SkiaSharp;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public partial class TripEventVisualizer
    {
        public static Type TEMPLATE_TYPE = typeof(TripEventVisualizer);

        public class TripEventVisualizerParameters
        {
            public HighlightParameters HighlightParameters { get; set; } = null;
            public bool EnableContextMenu { get; set; } = true;
            public bool EnableTripPageFeatures { get; set; } = true;
            public bool ShowBookingOnDemandButton { get; set; } = true;
        }

        public class HighlightParameters
        {
            public bool IsHighlighted { get; set; } = true;
            public TripEvent HighlightedTripEvent { get; set; } = null;
            public Color HighlightColor { get; set; } = Color.FromHex("#ffff4d");
        }

        /// <summary>
        /// Returns true if a MOT icon should be displayed related to the type of the transport.
        /// </summary>
        /// <returns>True if an icon should be displayed in MOT icon column.</returns>
        protected virtual bool ShowMotIcon()
        {
            // Any of these conditions hides the icon column. The 97 wait event is hidden only when
            // its icon setting is off.
            if (_tripEventType.Equals(TripEventType.PassThroughStopVehicle) ||
                _tripEventType.Equals(TripEventType.TurnInstructionWalk) ||
                (_tripEventType.Equals(TripEventType.ConnectionInfo97) &&
                 !AppConfig.Instance.TripDetails_ShowConnectionInfo97Icon) ||
                _tripEvent.ActionName.Equals("REACHED_DESTINATION"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the mot type for the trip visualisation. To hide the line number on chips a specific mot type is 
        /// needed that marks the trip event as a walk.
        /// For chips the mot type 100 is need as that is used to match the chip mot type on the server.
        /// For the chip wait event there is the 97 mot type that is used and shown on the mot icon column.
        /// </summary>
        /// <returns>Returns the mot type. 100 if there is a start or end chip event, otherwise returns mot type 97 or the mot type from the trip event if none of the conditions match.</returns>
        protected virtual int GetMotTypeForTripVisualisation()
        {
            int motType = 0;
            // An individual-transport enter or exit directly before a public enter or exit, or any
            // 98 event, gets mot type 100. Successor is dereferenced without a null check, so this
            // path expects one to exist.
            if ((_tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING) ||
                _tripEvent.CurrentAction.Equals(TripEvent.Action.ENTER_DRIVING)) &&
                (_tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.ENTER_VEHICLE) ||
                _tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE)) ||
                _tripEventType.Equals(TripEventType.ConnectionInfo98))
            {
                motType = 100;
            }
            else
            {
                // Any other event uses the line's mot type, remapped through MotMerge_General when
                // the setting has an entry for it. For example, a mapping 5 -> 4 shows mot 5 with
                // the icon for 4.
                motType = _tripEvent.Line.MotTypeOrCode;

                if (AppConfig.Instance.MotMerge_General.ContainsKey(motType))
                    motType = AppConfig.Instance.MotMerge_General[motType];
            }
            return motType;
        }

        /// <summary>
        /// Build and return the MOT Icon to be displayed.
        /// </summary>
        /// <returns></returns>
        protected virtual Image GetMotIcon()
        {
            Image motIcon = new Image
            {
                Source = ImageHelper.GetLineImageSource(_tripEvent.Line.Number, null, GetMotTypeForTripVisualisation(), null),
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 5, 0, 5),
            };

            // set system icon for extended wait-chips (97 code activied in settings extended wait chips intervall)
            if (AppConfig.Instance.TripDetails_ShowConnectionInfo97Icon)
            {
                // Only wait-entry events are switched to the mot_97 icon, and only when the 97
                // icon setting is on.
                if (_tripEvent.CurrentAction.Equals(TripEvent.Action.enter_wait))
                {
                    motIcon.Source = ImageHelper.GetImageSource("mot_97");
                }
            }

            // Mode-sharer icons are skipped for 97 and 100 events, so those keep the icon chosen
            // above.
            if (_tripEvent.Line.MotTypeOrCode != 97 &&
                GetMotTypeForTripVisualisation() != 100)
            {
                // A line number or mot code 107 marks a mode-sharer stop. When the location has a
                // foreign key, a provider-specific image is tried first.
                if (!string.IsNullOrEmpty(_tripEvent.Line.Number) || _tripEvent.Line.MotTypeOrCode == 107)
                {
                    // Load images for modesharers.
                    if (_tripEvent.Location.ForeignKey != null)
                        motIcon.Source = ImageHelper.GetModeSharerImageSource(_tripEvent.Location.ForeignKey);

                    // If no provider image was found, mot codes 103 and 106 fall back to the
                    // car-station image and everything else to the bike-station image.
                    if (motIcon.Source == null)
                        motIcon.Source = _tripEvent.Line.MotCode == 103 || _tripEvent.Line.MotCode == 106 ? ImageHelper.GetImageSource("modesharer_default_car_station") : ImageHelper.GetImageSource("modesharer_default_bike_station");
                }
            }

            // This check runs last so that it overrides every icon chosen above. An interchange at
            // the same location and the same platform string shows no icon.
            if (_tripEventType == TripEventType.ExitVehicleAndInterchange && _tripEvent.Successor != null && _tripEvent.Location.Equals(_tripEvent.Successor.Location) && string.Equals(_tripEvent.Location.PlatformString, _tripEvent.Successor.Location.PlatformString))
            {
                // hide image for changing on the same platform
                motIcon.Source = "";
            }

            return motIcon;
        }

        /// <summary>
        /// Return the Text from a Grid that should have contain exactly one Label element.
        /// </summary>
        /// <param name="view">The View object that should be checked.</param>
        /// <returns>Label Text from a Grid which is child of a View.</returns>
        protected string GetGridViewText(View view)
        {
            // Returns an empty string when the grid has no Label child. When there are several
            // Labels, the last one's text wins.
            string gridText = "";
            // Get label from grid view based on identifying there typeof.
            var gridList = ((Grid)view).Children.Where(x => x.GetType() == typeof(Label));
            foreach (Label label in gridList)
            {
                gridText = label.Text;
            }
            return gridText;
        }

        protected string GetStackViewText(View view)
        {
            // Same rule as GetGridViewText, applied to a StackLayout: an empty string when there
            // is no Label, otherwise the last Label's text.
            string gridText = "";
            // Get label from grid view based on identifying there typeof.
            var gridList = ((StackLayout)view).Children.Where(x => x.GetType() == typeof(Label));
            foreach (Label label in gridList)
            {
                gridText = label.Text;
            }
            return gridText;
        }

        /// <summary>
        /// Returns true if a time cell should be displayed and the time avaiable.
        /// </summary>
        /// <returns>True if an time cell should be displayed.</returns>
        protected virtual bool ShowTimeView()
        {
            // Walking and driving turn instructions have no time cell. Every other event type,
            // including Unknown, shows one.
            if (_tripEventType.Equals(TripEventType.TurnInstructionWalk) ||
                _tripEventType.Equals(TripEventType.TurnInstructionDriving))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the image resource that is put in the notify priority icon column.
        /// The image could be generated on the server side or a local image.
        /// </summary>
        /// <returns></returns>
        protected virtual ImageSource GetNotifyPriorityImageSource()
        {
            // Returns an empty source rather than null when there are no notes, so the icon column
            // stays empty.
            if (_tripEvent.Notes == null || _tripEvent.Notes.Count == 0)
            {
                return "";
            }

            string iconFileName = Note.GetNoteIndicatorIconPath(_tripEvent.Notes);
            // The indicator icon derived from the notes is used only when it exists. Otherwise the
            // local notify image is shown.
            if (ImageHelper.IconExists(iconFileName))
            {
                return ImageHelper.GetImageSource(iconFileName);
            }

            // fallback to local notify image
            return ImageHelper.GetImageSource("notify");
        }

        /// <summary>
        /// Checks if the trip event is highlighted or not if highlight parameters object is not null.
        /// </summary>
        /// <returns>True if this trip event visualizer should be highlighted.</returns>
        protected bool IsHighlighted()
        {
            // Only the IsHighlighted flag is checked here. HighlightedTripEvent and HighlightColor
            // play no part in this decision.
            if (_highlightParameters != null &&
                _highlightParameters.IsHighlighted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set the extender view state by changing the icon displayed on the extender.
        /// </summary>
        /// <param name="isExtended">True sets the receiver icon to the arrow up that indicates the extended state.</param>
        public void SetExtenderViewState(bool isExtended)
        {
            // This is a no-op when no extender image was created, so it can be called on any
            // visualizer.
            if (_extendImage == null) { return; }

            if (isExtended)
            {
                _extendImage.Source = ImageHelper.GetImageSource("arrow_up");
            }
            else
            {
                _extendImage.Source = ImageHelper.GetImageSource("arrow_down");
            }
        }

        /// <summary>
        /// Returns true if the current trip event have child events, TripEvent.Actions.enter_indivmot,TripEvent.Actions.exit_indivmot events are excepted.
        /// </summary>
        /// <returns></returns>
        protected bool HasChildEvents()
        {
            // Individual-transport enter and exit events never count as expandable, even when they
            // have child events. A null ChildEvents list counts as no children.
            if (!_tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING) &&
                !_tripEvent.CurrentAction.Equals(TripEvent.Action.ENTER_DRIVING))
            {
                if (_tripEvent.ChildEvents?.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public enum TripEventType
        {
            EnterVehicle,
            ExitVehicleAndReachedDestination,
            ExitVehicleAndWalk,
            ExitVehicleAndInterchange,
            ConnectionInfo98,
            PassThroughStopVehicle,
            TurnInstructionWalk,
            StartWalk,
            EndWalkAndReachedDestination,
            ConnectionInfo97,
            EnterDriving,
            TurnInstructionDriving,
            Unknown
        }
    }
}
