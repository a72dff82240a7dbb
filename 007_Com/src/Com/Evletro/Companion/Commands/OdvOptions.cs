/*
 * Commands offered for a chosen stop or place (an Odv) that store it in global data as departure
 * point, origin, destination or via point and then take the app to the matching section. Each
 * subclass keeps the Odv passed to its constructor in the shared _odv field. On Execute it writes
 * that Odv to global data and passes it to ProfileManager.UpdateLastOdv unless it carries the
 * DONT_SAVE_IN_PROFILE tag, then navigates. The trip commands refresh an already open TripPage
 * instead of clearing the navigation stack.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Companion.Commands;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Com.Evletro.Companion.Commands
{
	/// <summary>
	/// Base for the Odv commands: CanExecute returns true for every parameter and the base Execute
	/// does nothing, so only the subclasses act.
	/// </summary>
	public class OdvOptionCommand : ICommand
	{
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Set only by the subclass constructors; Execute ignores its parameter and works on this
		/// value.
		/// </summary>
		protected Odv _odv;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public virtual void Execute(object parameter) {}
	}

	public class OdvOptionDepartureCommand : OdvOptionCommand
	{
		public OdvOptionDepartureCommand(Odv odv)
		{
			_odv = odv;
		}

		public override void Execute(object parameter)
		{
			AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.MAP_SELECTPOINT_DEPARTURE);
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, _odv);

			if(!_odv.Tags.Contains("DONT_SAVE_IN_PROFILE"))
			{
				ProfileManager.Instance.UpdateLastOdv(_odv);
			}

			// The stack is cleared before the switch, so earlier pages are not kept beneath the
			// departures section.
			NavigationManager.Instance.ClearNavigationStack();
			NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.DEPARTURES, null);
		}
	}

	public class OdvOptionFromCommand : OdvOptionCommand
	{
		public OdvOptionFromCommand(Odv odv)
		{
			_odv = odv;
		}

		public override void Execute(object parameter)
		{
			AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.MAP_SELECTPOINT_ORIGIN);
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, _odv);

			if(!_odv.Tags.Contains("DONT_SAVE_IN_PROFILE"))
			{
				ProfileManager.Instance.UpdateLastOdv(_odv);
			}

			// Wenn bereits die TripPage geöffnet ist, bekommen wir nach dem Rücksprung keine Haltestelleninformationen mehr
			if(NavigationManager.Instance.CurrentPage is TripPage)
			{
				((TripPage) NavigationManager.Instance.CurrentPage).FillOdvInformation();
				((TripPage) NavigationManager.Instance.CurrentPage).RequestTripsIfPossible();
				// Returning here keeps the current navigation stack and the open TripPage; the
				// section switch below runs only when another page is showing.
				return;
			}

			NavigationManager.Instance.ClearNavigationStack();
			NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS, null);
		}
	}

	public class OdvOptionToCommand : OdvOptionCommand
	{
		public OdvOptionToCommand(Odv odv)
		{
			_odv = odv;
		}

		public override void Execute(object parameter)
		{
			AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.MAP_SELECTPOINT_DESTINATION);
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, _odv);

			if(!_odv.Tags.Contains("DONT_SAVE_IN_PROFILE"))
			{
				ProfileManager.Instance.UpdateLastOdv(_odv);
			}

			// Wenn bereits die TripPage geöffnet ist, bekommen wir nach dem Rücksprung keine Haltestelleninformationen mehr
			if(NavigationManager.Instance.CurrentPage is TripPage)
			{
				((TripPage) NavigationManager.Instance.CurrentPage).FillOdvInformation();
				((TripPage) NavigationManager.Instance.CurrentPage).RequestTripsIfPossible();
				return;
			}

			NavigationManager.Instance.ClearNavigationStack();
			NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS, null);
		}
	}

	public class OdvOptionViaCommand : OdvOptionCommand
	{
		public OdvOptionViaCommand(Odv odv)
		{
			_odv = odv;
		}

		public override void Execute(object parameter)
		{
			// Wraps the Odv in a single ViaPoint with the fixed arguments -1 and 0 and stores that
			// one-element list under the via key; unlike the other commands, no analytics event is
			// tracked.
			ViaPoint viaPoint = new ViaPoint(_odv, -1, 0);
			List<ViaPoint> viaPoints = new List<ViaPoint>() {viaPoint};
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_VIA, viaPoints);

			if(!_odv.Tags.Contains("DONT_SAVE_IN_PROFILE"))
			{
				ProfileManager.Instance.UpdateLastOdv(_odv);
			}

			// Wenn bereits die TripPage geöffnet ist, bekommen wir nach dem Rücksprung keine Haltestelleninformationen mehr
			if(NavigationManager.Instance.CurrentPage is TripPage)
			{
				((TripPage) NavigationManager.Instance.CurrentPage).FillOdvInformation();
				((TripPage) NavigationManager.Instance.CurrentPage).RequestTripsIfPossible();
				return;
			}

			NavigationManager.Instance.ClearNavigationStack();
			NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS, null);
		}
	}
}
