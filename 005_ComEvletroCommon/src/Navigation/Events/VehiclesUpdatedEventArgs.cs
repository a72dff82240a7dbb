/*
 * Navigation event carrying a read-only list of vehicles. ToString prints the type name and the
 * vehicles joined by commas; a null or empty list prints as empty brackets, since concatenating
 * null adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
	public class VehiclesUpdatedEventArgs : NavigationEventArgs
	{

		public readonly IReadOnlyList<NavigationVehicle> Vehicles;

		public VehiclesUpdatedEventArgs(NavigationObserver source, IReadOnlyList<NavigationVehicle> vehicles) : base(source)
		{
			this.Vehicles = vehicles;
		}

		public override string ToString()
		{
			return this.GetType().Name + ":  vehicles=[" + (Vehicles != null && Vehicles.Count != 0 ? string.Join(", ", Vehicles.Select(i => i.ToString())) : null) + "]";
		}

	}

}
