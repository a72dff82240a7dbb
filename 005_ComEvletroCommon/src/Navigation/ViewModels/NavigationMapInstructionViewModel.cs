/*
 * Drives a map overlay that shows either one trip instruction with a departure countdown, or a
 * walk's turn-by-turn instructions that the user can step through. The constructor picks the mode.
 * For a WALK_ARRIVE event with a valid child index it anchors on that child and then moves a
 * cursor along Predecessor/Successor links; otherwise it keeps the event itself. The navigation
 * commands move the cursor, raise change notification for every property and report the selected
 * event to the listener. Position updates and heartbeats only re-raise MapInstructionText, so
 * distances and countdowns refresh without rebuilding the model.
 */
using System;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Util;
using static Com.Evletro.Common.Util.MainLoop;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.ViewModels
{
	public class NavigationMapInstructionViewModel : ViewModel, HeartbeatListener
	{
		public enum ChangeTurnInstructionType
		{
			Next,
			Previous
		}

		/// <summary>
		/// Cursor: the walk instruction currently shown, moved by HandleViewClick; it stays null
		/// outside walk mode.
		/// </summary>
		public TripEvent _currentTurnInstructionTripEvent;
		/// <summary>
		/// Anchor: the walk instruction this model was built for. It never changes after
		/// construction and limits how far back the user can step.
		/// </summary>
		TripEvent _turnInstructionTripEvent;
		/// <summary>
		/// Set only when not in walk mode; it drives the countdown text.
		/// </summary>
		TripEvent _currentTripEvent;

		// Converter needs public excess.
		public EvletroPosition CurrentPosition
		{
			private get
			{
				return _currentPosition;
			}

			set
			{
				_currentPosition = value;
				// Distance is only shown while the cursor sits on the anchor, so in any other
				// state a new position needs no refresh.
				if (_turnInstructionTripEvent != null && _currentTurnInstructionTripEvent != null && _turnInstructionTripEvent.Equals(_currentTurnInstructionTripEvent))
				{
					OnPropertyChanged(nameof(MapInstructionText));
				}
			}
		}
				
		EvletroPosition _currentPosition;
		Command _previousClickedCommand;
		Command _nextClickCommand;

		public ICommand PreviousClickCommand
        {
			get
            {
				if (_previousClickedCommand == null)
                {
					// Created on first read and then reused, so every binding gets the same
					// command instance.
					_previousClickedCommand = new Command(() =>
					{
						HandleViewClick(ChangeTurnInstructionType.Previous);
					});
                }
				return _previousClickedCommand;
            }
        }

		public ICommand NextClickCommand
		{
			get
            {
				if (_nextClickCommand == null)
                {
					_nextClickCommand = new Command(() =>
					{
						HandleViewClick(ChangeTurnInstructionType.Next);						
					});
                }
				return _nextClickCommand;
            }
		}

		/// <summary>
		/// A null event leaves every field unset, including the listener, so the text is empty and
		/// both buttons are hidden. A WALK_ARRIVE event whose ChildEvents has more than childIndex
		/// entries enters walk mode on that child. Any other case, including a negative or
		/// out-of-range index, falls back to showing tripEvent directly.
		/// </summary>
		public NavigationMapInstructionViewModel(TripEvent tripEvent, int childIndex, ViewModelListener listener)
		{
			if (tripEvent == null)
			{
				return;
			}

			ViewModelListener = listener;

			if (tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE) && childIndex >= 0)
			{
				if (tripEvent.ChildEvents?.Count > childIndex)
				{
					_currentTurnInstructionTripEvent = tripEvent.ChildEvents[childIndex];
					_turnInstructionTripEvent = tripEvent.ChildEvents[childIndex];
					return;
				}
			}

			_currentTripEvent = tripEvent;
		}

		public string MapInstructionText
		{
			get
			{
				if(_turnInstructionTripEvent != null)
                {
					// Only the anchor instruction gets the live distance; later instructions are
					// shown without one.
					if (_turnInstructionTripEvent.Equals(_currentTurnInstructionTripEvent))
					{
						return GetWalkInstructionString(true);
					}
					return GetWalkInstructionString(false);
				}
				else if (_currentTripEvent != null)
                {
					var prefix = "";

					//in case we enter or exit a vehicle, we have the information about the upcoming vehicle departure time
					//therefore we combine the departure time with a descriptor.
					//in general, this could be done for all trip events and their times, however, we currently do not have
					//the time for each trip (except for the arrival of course).
					if (_currentTripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE || _currentTripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                    {
						// Milliseconds until the vehicle event, judging by the thresholds below;
						// the value is negative once that time has passed.
						long duration = _currentTripEvent.Time - DateTimeHelper.Now();

						// Under ten seconds, including any past time, the prefix is "Now". For
						// example, 45,000 ms takes the branch for under one minute, while 300,000
						// ms is formatted as-is.
						if (duration < 10000)
                        {
							prefix = I18n.I18n.Get("Now")+": ";
						}
						else if (duration < DateTimeHelper.MS_PER_MIN)
                        {
							prefix = I18n.I18n.Get("In") + " <" + DateTimeHelper.GetDurationStringFromDuration(DateTimeHelper.MS_PER_MIN) + ": ";
						}
						else
                        {
							string durationString = DateTimeHelper.GetDurationStringFromDuration(duration);
							prefix = I18n.I18n.Get("In") + " " + durationString + ": ";
						}
					}

					return prefix + NavigationUITextHelper.GetVisualInfoLine(_currentTripEvent,NavigationUITextHelper.ANNOUNCEMENT_INDEX,false);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// 0 hides the button outside walk mode; 0.2 dims it when stepping in that direction is
		/// blocked.
		/// </summary>
		public double PreviousOpacity
		{
			get
			{
				if (_currentTurnInstructionTripEvent == null)
				{
					return 0;
				}

				if (IsPreviousEnabled == false)
				{
					return 0.2;
				}
				return 1;
			}
		}

		public double NextOpacity
		{
			get
			{
				if (_currentTurnInstructionTripEvent == null)
				{
					return 0;
				}

				if (IsNextEnabled == false)
				{
					return 0.2;
				}
				return 1;
			}
		}

		public bool IsPreviousEnabled
		{
			get
			{
				if (_currentTurnInstructionTripEvent == null)
				{
					return false;
				}

				// Stepping back stops at the anchor, even if the anchor has a predecessor, so the
				// user cannot go before the instruction this view was created for.
				return _currentTurnInstructionTripEvent?.Predecessor != null && !ReferenceEquals(_currentTurnInstructionTripEvent, _turnInstructionTripEvent);
			}
		}

		public bool IsNextEnabled
		{
			get
			{
				if (_currentTurnInstructionTripEvent == null)
				{
					return false;
				}

				// Stepping forward is limited only by the end of the Successor chain.
				return _currentTurnInstructionTripEvent?.Successor != null;
			}
		}

		/// <summary>
		/// Moves the cursor one step when the matching Is*Enabled allows it. A blocked move returns
		/// without notifying bindings or the listener.
		/// </summary>
		void HandleViewClick(ChangeTurnInstructionType type)
		{
		TripEvent newTripEvent = null;
			if (type.Equals(ChangeTurnInstructionType.Previous))
			{
				if (IsPreviousEnabled)
				{
					newTripEvent = _currentTurnInstructionTripEvent.Predecessor;
				}
			}
			else if (type.Equals(ChangeTurnInstructionType.Next))
			{
				if (IsNextEnabled)
				{
					newTripEvent = _currentTurnInstructionTripEvent.Successor;
				}
			}

			if (newTripEvent == null)
			{
				return;
			}

			_currentTurnInstructionTripEvent = newTripEvent;

			TriggerUpdate();
		}

		void TriggerUpdate()
		{
			// An empty property name tells bindings that every property changed, so text,
			// opacities and enabled states refresh together.
			OnPropertyChanged(string.Empty);

			if (ViewModelListener != null)
			{
				// The listener receives the newly selected instruction as the TRIPEVENT parameter.
				var mc = new EvletroCommand(EvletroCommandAction.TURN_INSTRUCTION_SELECTED);
				mc.SetParameter(EvletroCommandParameter.TRIPEVENT, _currentTurnInstructionTripEvent);
				ViewModelListener.OnCommandTriggered(this, mc);
			}
		}

		/// <summary>
		/// With a known position on the anchor, measures from that position, converted into the
		/// anchor's map coordinates, to the anchor's location. Otherwise an empty distance string
		/// goes to the helper.
		/// </summary>
		string GetWalkInstructionString(bool useCurrentPosition)
		{
			var distance = string.Empty;

			//Distance calculation must only be done if the current trip event ist equal to the orientation
			//instruction which is the first instruction of a walk
			if (useCurrentPosition && CurrentPosition != null)
			{
				var currentPos = CurrentPosition.GetAsCoordinateType(_turnInstructionTripEvent.Location.MapName);

				var currentX = currentPos.CoordX;
				var currentY = currentPos.CoordY;

				var dist1 = _turnInstructionTripEvent.Location.DistanceTo(currentX, currentY);

				// If the distance is an integer type, this rounds down to a multiple of five: 23 /
				// 5 * 5 = 20.
				dist1 = dist1 / 5 * 5;

				distance = dist1.ToString();
			}
			return NavigationUITextHelper.GetWalkInstructionString(_currentTurnInstructionTripEvent, distance);
		}

		/// <summary>
		/// Called periodically; re-raising the text keeps the departure countdown current.
		/// </summary>
		public void OnHeartbeat(long sinceLastHeartbeat)
		{
			OnPropertyChanged(nameof(MapInstructionText));
		}
	}
}
