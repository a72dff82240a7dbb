/*
 * Immutable description of a vehicle during navigation: its line, direction, next stop, id,
 * offered services and a delegate for requesting a service.
 */
using System;

namespace Com.Evletro.Common.Navigation
{
    public class NavigationVehicle
    {
        public readonly string Direction;
        public readonly string LineName;
        public readonly string NextStop;
        public readonly string Id;
        public readonly Service[] Services;
        /// <summary>
        /// Takes an int and a callback with a bool; whoever builds the vehicle supplies what it
        /// does.
        /// </summary>
        public readonly Action<int, Action<bool>> RequestServiceAction;

        public NavigationVehicle(string direction, string lineName, string nextStop, string id, Service[] services, Action<int, Action<bool>> requestServiceAction) {
            Direction = direction;
            LineName = lineName;
            NextStop = nextStop;
            Id = id;
            Services = services;
            RequestServiceAction = requestServiceAction;
        }

        /// <summary>
        /// Services and the delegate are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"NavigationVehicle(Direction={Direction}, LineName={LineName}, Id={Id}, NextStop={NextStop})";
        }

        public class Service
        {
            public readonly int Code;
            public readonly string Name;

            public Service(int code, string name)
            {
                Code = code;
                Name = name;
            }

            /// <summary>
            /// Static request codes shared by all instances, separate from each instance's Code.
            /// </summary>
            public static int StopRequestCode = 1;
            public static int ServiceRequest = 2;
            public static int DoorSignalRequest = 3;
        }
    }
}
