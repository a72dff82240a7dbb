using System.Collections.Generic;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Util;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using static Com.Evletro.Common.Util.MainLoop;

namespace Com.Evletro.Common.Navigation.ViewModels
{
	/// <summary>
	/// The current step of the navigation and, for a walk with turn instructions, the turn
	/// instruction to do now; also the vehicles nearby and the services of the vehicle the user is
	/// in. While a step is shown, the texts are refreshed on each heartbeat so departure countdowns
	/// advance.
	/// </summary>
	public class NavigationInstructionViewModel : ViewModel, HeartbeatListener
	{
		Trip _trip;
		TripEvent _currentTripEvent;
		int _childIndex = -1;
		IReadOnlyList<NavigationVehicle> _vehicles;
		Command _childInstructionClickCommand;

		public NavigationInstructionViewModel(Trip trip, ViewModelListener listener)
		{
			_trip = trip;
			ViewModelListener = listener;
		}

		#region state

		public Trip Trip
		{
			get { return _trip; }
		}

		public TripEvent CurrentTripEvent
		{
			get { return _currentTripEvent; }
		}

		/// <summary>
		/// Whether the trip continues to a further destination once this one is reached.
		/// </summary>
		public bool IsSuccessiveDestinationAvailable { get; set; }

		public IReadOnlyList<NavigationVehicle> Vehicles
		{
			get { return _vehicles; }
		}

		/// <summary>
		/// The vehicle the user boards or rides in: the first nearby vehicle of the line of the
		/// current step, or null.
		/// </summary>
		public NavigationVehicle CurrentVehicle
		{
			get
			{
				if (_vehicles == null || _currentTripEvent?.Line == null)
				{
					return null;
				}
				string lineName = _currentTripEvent.GetDisplayLineName();
				foreach (NavigationVehicle vehicle in _vehicles)
				{
					if (vehicle.LineName != null && (vehicle.LineName.Equals(lineName) || vehicle.LineName.Equals(_currentTripEvent.Line.Number)))
					{
						return vehicle;
					}
				}
				return null;
			}
		}

		#endregion

		#region bound values

		public ImageSource InstructionImageSource
		{
			get
			{
				if (_currentTripEvent == null)
				{
					return null;
				}
				return ImageHelper.GetTurnInstructionImageSource(_currentTripEvent);
			}
		}

		public string InstructionText
		{
			get { return NavigationUITextHelper.GetVisualInfoLine(_currentTripEvent, -1, true); }
		}

		/// <summary>
		/// The event's own hint text, or the direction when it has none.
		/// </summary>
		public string InstructionHintText
		{
			get
			{
				if (_currentTripEvent == null)
				{
					return string.Empty;
				}
				if (!string.IsNullOrEmpty(_currentTripEvent.AdditionalText))
				{
					return _currentTripEvent.AdditionalText;
				}
				return _currentTripEvent.TowardsText ?? string.Empty;
			}
		}

		TripEvent ChildEvent
		{
			get
			{
				if (_currentTripEvent?.ChildEvents == null || _childIndex < 0 || _childIndex >= _currentTripEvent.ChildEvents.Count)
				{
					return null;
				}
				return _currentTripEvent.ChildEvents[_childIndex];
			}
		}

		public bool IsChildInstructionVisible
		{
			get { return ChildEvent != null; }
		}

		public string ChildInstructionLabelText
		{
			get { return I18n.I18n.Get("Now") + ":"; }
		}

		public ImageSource ChildInstructionImageSource
		{
			get
			{
				TripEvent child = ChildEvent;
				return child != null && child.IsTurnInstruction() ? ImageHelper.GetTurnInstructionImageSource(child) : null;
			}
		}

		public bool IsChildInstructionImageVisible
		{
			get { return ChildEvent?.IsTurnInstruction() ?? false; }
		}

		public FormattedString ChildInstructionText
		{
			get
			{
				FormattedString text = new FormattedString();
				TripEvent child = ChildEvent;
				if (child != null)
				{
					text.Spans.Add(new Span { Text = NavigationUITextHelper.GetVisualInfoLine(_currentTripEvent, _childIndex, false) });
				}
				return text;
			}
		}

		/// <summary>
		/// Tells the listener the child instruction was chosen, with the child event.
		/// </summary>
		public ICommand ChildInstructionClickCommand
		{
			get
			{
				if (_childInstructionClickCommand == null)
				{
					_childInstructionClickCommand = new Command(() =>
					{
						TripEvent child = ChildEvent;
						if (child == null || ViewModelListener == null)
						{
							return;
						}
						var command = new EvletroCommand(EvletroCommandAction.TURN_INSTRUCTION_SELECTED);
						command.SetParameter(EvletroCommandParameter.TRIPEVENT, child);
						ViewModelListener.OnCommandTriggered(this, command);
					});
				}
				return _childInstructionClickCommand;
			}
		}

		public bool VehicleListVisisble
		{
			get { return _vehicles != null && _vehicles.Count > 0; }
		}

		public bool ServiceButtonsVisisble
		{
			get { return CurrentVehicle?.Services?.Length > 0; }
		}

		#endregion

		#region updates

		public void UpdateTrip(Trip trip)
		{
			_trip = trip;
			NotifyContentChanged();
		}

		/// <summary>
		/// Shows the event (null clears it) and its child at childIndex (-1 for none). While an
		/// event is shown, the view model listens to the heartbeat.
		/// </summary>
		public void UpdateTripEvent(TripEvent tripEvent, int childIndex)
		{
			_currentTripEvent = tripEvent;
			_childIndex = childIndex;

			if (tripEvent != null && !MainLoop.Instance.HasListener(this))
			{
				MainLoop.Instance.AddListener(this);
			}
			else if (tripEvent == null)
			{
				CancelUpdateLoop();
			}
			NotifyContentChanged();
			OnPropertyChanged(nameof(CurrentVehicle));
		}

		public void UpdateVehicles(IReadOnlyList<NavigationVehicle> vehicles)
		{
			_vehicles = vehicles;
			OnPropertyChanged(nameof(Vehicles));
			OnPropertyChanged(nameof(VehicleListVisisble));
			OnPropertyChanged(nameof(CurrentVehicle));
			OnPropertyChanged(nameof(ServiceButtonsVisisble));
		}

		/// <summary>
		/// Stops the heartbeat refresh.
		/// </summary>
		public void CancelUpdateLoop()
		{
			MainLoop.Instance.RemoveListener(this);
		}

		public void OnHeartbeat(long sinceLastHeartbeat)
		{
			OnPropertyChanged(nameof(InstructionText));
			OnPropertyChanged(nameof(ChildInstructionText));
		}

		#endregion
	}
}
