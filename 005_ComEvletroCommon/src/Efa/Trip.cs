using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Efa.Content;
using Com.Evletro.Common.Extensions;
using System.Xml.Serialization;

namespace Com.Evletro.Common.Efa
{
    namespace Basic
    {
        /// <summary>
        /// Class <c>TripAddData</c> is an additional data object of a trip.
        /// </summary>
        public class TripAddData
        {
            /// <summary>
            /// Class <c>TripAddParkingData</c> serves parking needful information.
            /// </summary>
            public class TripAddParkingData
            {
                /// <summary>
                /// Gets or sets the walk time to car for intermodal trips.
                /// </summary>
                public int WalkTimeToCar { get; set; } = -1;

                /// <summary>
                /// Gets or sets the time to find car for intermodal trips.
                /// </summary>
                public int TimeToFindCar { get; set; } = -1;

                /// <summary>
                /// Gets or sets the walk time from car to destination for intermodal trips.
                /// </summary>
                public int WalkTimeToDestination { get; set; } = -1;
            }

            /// <summary>
            /// Class <c>TripAddCO2Data</c> serves CO2 emission profile lower and upper boundaries.
            /// </summary>
            public class TripAddCO2Data
            {
                /// <summary>
                /// Gets or sets the name of CO2 emission profile.
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// Gets or sets the emission lower boundary of CO2 emission in grams.
                /// </summary>
                public double EmissionLowerBoundary { get; set; }

                /// <summary>
                /// Gets or sets the emission upper boundary of CO2 emission in grams.
                /// </summary>
                public double EmmissionUpperBoundary { get; set; }
            }

            /// <summary>
            /// Class <c>TripAddDataEnergyConsumption</c> serves energy consumption information in calories.
            /// </summary>
            public class TripAddDataEnergyConsumption
            {
                /// <summary>
                /// Gets or sets the name of the energy consumption profile.
                /// </summary>
                public string ProfileName { get; set; }

                /// <summary>
                /// Gets or sets the energy consumption by walking in calories.
                /// </summary>
                public double CaloriesByWalking { get; set; }

                /// <summary>
                /// Gets or sets the energy consumption by bike in calories.
                /// </summary>
                public double CaloriesByBike { get; set; }
            }

            ///<summary>
            /// Class <c>TripAddDataCarCosts</c> serves carcosts as additional data.
            ///</summary>
            public class TripAddDataCarCosts
            {
                /// <summary>
                /// Gets or sets the name of the CarCost profile.
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// Gets or sets the deprecation costs of trip.
                /// </summary>
                public double DeprecationCosts { get; set; }

                /// <summary>
                /// Gets or sets the total costs of trip.
                /// </summary>
                public double TotalCosts { get; set; }
            }

            /// <summary>
            /// Gets or sets the parking data of trip.
            /// </summary>
            public TripAddParkingData ParkingData { get; set; }


            /// <summary>
            /// Gets or sets the CO2 emission data of trip.
            /// </summary>
            public List<TripAddCO2Data> Co2Data { get; set; } = new List<TripAddCO2Data>();

            /// <summary>
            /// Gets or sets the energy consumption data of trip in calories.
            /// </summary>
            public List<TripAddDataEnergyConsumption> EnergyConsumption { get; set; } = new List<TripAddDataEnergyConsumption>();

            /// <summary>
            /// Gets or sets the CarCost data of trip.
            /// </summary>
            public List<TripAddDataCarCosts> CarCosts { get; set; } = new List<TripAddDataCarCosts>();
        }

        /// <summary>
        /// Class <c>Trip</c> models a Trip object from server response.
        /// </summary>
        /// <remarks>
        /// Contains addtional information that are not in the partial trips.
        /// </remarks>
        public class Trip
        {
            /// <summary>
            /// Gets or sets the additional data of trip.
            /// </summary>
            public TripAddData AddData { get; set; }

            /// <summary>
            /// Gets or sets the list of partial trips contained in this trip.
            /// </summary>
            public List<PartialTrip> PartialTrips { get; set; }
            
            /// <summary>
            /// Gets or sets the list of partial trips contained in this trip without artificial interchange trips.
            /// </summary>
            public IEnumerable<PartialTrip> PartialTripsWithoutArtificialInterchanges
            {
                // The filter is lazy and runs again on each enumeration. It throws when
                // PartialTrips is null, which it is only after the finalizer has run.
                get { return PartialTrips.Where(arg => !arg.IsArtificialInterchange); }
            }

            /// <summary>
            /// Gets the number of partial trips contained in this trip.
            /// </summary>
            public int PartialTripCount
            {
                get { return PartialTrips.Count; }
            }

            /// <summary>
            /// Gets all notes of all partial trips.
            /// </summary>
            public List<Note> AllNotes
            {
                get
                {
                    List<Note> allNotes = new List<Note>();
                    foreach (PartialTrip partialTrip in PartialTrips)
                    {
                        // Partial trips whose Notes is null are skipped here. HasNotes and
                        // GetHighestNotePriority have no such null check.
                        if (partialTrip.Notes != null && partialTrip.Notes.Count > 0)
                        {
                            allNotes.AddRange(partialTrip.Notes);
                        }
                    }
                    return allNotes;
                }
            }

            /// <summary>
            /// Gets or sets the combined tariff zones.
            /// </summary>
            public List<string> CombinedTariffZones { get; set; }

            /// <summary>
            /// Gets or sets if the trip has vias (legacy).
            /// </summary>
            [Obsolete]
            public bool ContainsVias { get; set; }

            /// <summary>
            /// Gets or sets the group index.
            /// </summary>
            public int GroupIndex { get; set; }

            /// <summary>
            /// Gets or sets the interchange count.
            /// </summary>
            public int InterchangeCount { get; set; }

            /// <summary>
            /// Gets or sets if it is an alternative trip.
            /// </summary>
            public bool IsAlternativeTrip { get; set; }

            /// <summary>
            /// Gets or sets if the trip contains any real time information.
            /// </summary>
            public bool IsAnyRealtimeAvailable
            {
                get
                {
                    foreach (PartialTrip pt in PartialTrips)
                    {
                        if (pt.IsRealtimeMonitored)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Gets or sets the planned arrival timestamp.
            /// </summary>
            public long PlannedArrivalStamp
            {
                // With no partial trips this returns -1, and every other stamp property does the
                // same. Callers formatting the value should check for -1 first.
                get { return (PartialTrips.Count > 0) ? PartialTrips[PartialTrips.Count - 1].Destination.PlannedTime : -1; }
            }

            /// <summary>
            /// Gets or sets the planned departure timestamp.
            /// </summary>
            public long PlannedDepartureStamp
            {
                get { return (PartialTrips.Count > 0) ? PartialTrips[0].Origin.PlannedTime : -1; }
            }

            /// <summary>
            /// Gets or sets the first planned departure timestamp of a Public Transport.
            /// </summary>
            public long PlannedFirstPTDepartureStamp
            {
                get {
                    if (PartialTrips.Count <= 0) {
                        return -1;
                    } 
                
                    // Leading walk or other non-public legs are skipped. The result is -1 when the
                    // trip has no public transport leg.
                    PartialTrip ptrip = PartialTrips.FirstOrDefault(p => p.IsPublicTransport);

                    return ptrip?.Origin.PlannedTime ?? -1;
                }
            }

            /// <summary>
            /// Gets or sets the actual arrival timestamp including all real time information.
            /// </summary>
            public long RealtimeArrivalStamp
            {
                // Realtime stamps come from the edge legs only, so a delay on an inner leg shows
                // here only through the values of the first and last leg.
                get { return (PartialTrips.Count > 0) ? PartialTrips[PartialTrips.Count - 1].ArrivalStamp : -1; }
            }

            /// <summary>
            /// Gets or sets the actual departure timestamp including all real time information.
            /// </summary>
            public long RealtimeDepartureStamp
            {
                get { return (PartialTrips.Count > 0) ? PartialTrips[0].DepartureStamp : -1; }
            }

            /// <summary>
            /// Gets the destination odv of the last partial trip.
            /// </summary>
            public Odv Destination => this.GetPartialTripAt(this.PartialTripCount - 1).Destination;

            /// <summary>
            /// Gets the origin odv of the first partial trip.
            /// </summary>
            public Odv Origin => this.GetPartialTripAt(0).Origin;
           
            /// <summary>
            /// Gets or sets the user specific trip label.
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// Gets or sets the key of the trip category.
            /// </summary>
            public string TripCategoryKey { get; set; }

            /// <summary>
            /// Gets or sets the tariff zones content.
            /// </summary>
            public List<string> TariffZones { get; set; }

            /// <summary>
            /// Gets or sets the first stop of the trip.
            /// </summary>
            /// <remarks>
            /// Usually the first partial trip's origin.
            /// </remarks>
            public Odv FirstStop
            {
                get
                {
                    foreach (PartialTrip pt in PartialTrips)
                    {
                        // This returns the first origin whose Type is exactly "stop", so address
                        // or POI origins are skipped. The result is null when there is none.
                        if (pt.Origin.Type.Equals("stop"))
                        {
                            return pt.Origin;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets or sets the first public transportation stop of the trip.
            /// </summary>
            /// <remarks>
            /// Usually the first public partial trip's origin.
            /// </remarks>
            public Odv FirstPublicTransportStop
            {
                get
                {
                    foreach (PartialTrip pt in PartialTrips)
                    {
                        // Mode codes below 96 are treated as public transport here. The
                        // IsPublicTransport property used elsewhere may not agree with this
                        // threshold.
                        if (pt.Line.MotTypeOrCode < 96 && pt.Origin.Type.Equals("stop"))
                        {
                            return pt.Origin;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets or sets the last destination stop of the trip.
            /// </summary>
            /// <remarks>
            /// Usually the last partial trip's destination.
            /// </remarks>
            public Odv LastDestinationStop
            {
                get
                {
                    PartialTrip pt = null;
                    //FIND PREVIOUS
                    for (int i = this.PartialTrips.Count - 1; i >= 0; --i)
                    {
                        // The search runs backwards, so the last leg that ends at a stop wins.
                        pt = this.PartialTrips[i];
                        if (pt.Destination.Type.Equals("stop"))
                        {
                            return pt.Destination;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets or sets the last destination stop of a type public transportation of the trip.
            /// </summary>
            /// <remarks>
            /// Usually the last public partial trip.
            /// </remarks>
            public Odv LastPublicTransportDestinationStop
            {
                get
                {
                    PartialTrip pt = null;

                    //FIND PREVIOUS
                    for (int i = this.PartialTrips.Count - 1; i >= 0; --i)
                    {
                        pt = this.PartialTrips[i];
                        // Both conditions must hold, so a final walk to a stop does not count.
                        if (pt.IsPublicTransport && pt.Destination.Type.Equals("stop"))
                        {
                            return pt.Destination;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets or sets the option value.
            /// </summary>
            public int OptValue { get; set; }

            /// <summary>
            /// Gets or sets the session id.
            /// </summary>
            public string SessionId { get; set; }

            /// <summary>
            /// Gets or sets the result index.
            /// </summary>
            public int ResultIndex { get; set; }

            /// <summary>
            /// Gets or sets the request id of the original request.
            /// </summary>
            public string RequestId { get; set; }

            /// <summary>
            /// Gets or sets a custom tag that is processed by client.
            /// </summary>
            public object Tag { get; set; }

            /// <summary>
            /// Gets Indices of trips that will appear in the result list below the trip that contains via stop(s).
            /// </summary>
            public List<int> ViaIndices { get; private set; }

            /// <summary>
            /// Gets or sets a list of generic attributes in a key-value-pair
            /// </summary>
            public Dictionary<string, string> GenericAttributes { get; set; } = new Dictionary<string, string>();

            /// <summary>
            /// Gets or sets calculation index of additional trip.
            /// </summary>
            /// <description>
            /// If the property is 0 or greater than 0, this trip is an additional one. Otherwise is a standard trip.
            /// </description>
            public long AdditionalTripCalculationIndex { get; set; } = -1;

            /// <summary>
            /// Gets or sets the tickets covering this trip.
            /// </summary>
            public List<Ticket> Tickets { get; private set; }

            public bool TripImpossible
            {
                get; set;
            }

            /// <summary>
            /// Gets or sets the index if this trip is an explanation trip.
            /// </summary>
            /// <description>
            /// If the property is 0 or greater than 0, this trip calculated as an explanation trip in <see cref="IsExplanatoryTrip"/> is returned as true.
            /// Otherway the return value is false.
            /// </description>
            public long RealTimeExplanation { get; set; } = -1;


            /// <summary>
            /// Gets or sets if there is a different date in the point the origin and destination odv.
            /// </summary>
            public bool IsDifferentDate
            {
                get {
                    // A date chosen by the user in the global DateTimeSetting replaces the current
                    // date. If the setting or its date is missing, today is used.
                    DateTimeSetting dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                    long currentTime;
                    if (dateTimeSetting != null)
                    {
                        if (dateTimeSetting.Date != null)
                        {
                            // get the current time in milliseconds 
                            currentTime = dateTimeSetting.Date.Value.Ticks / TimeSpan.TicksPerMillisecond;
                        }
                        else
                        {
                            // get the current time in milliseconds 
                            currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        }
                    }else {
                        // get the current time in milliseconds 
                        currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    }

                    string currentDateString = DateTimeHelper.GetDateString(currentTime).ToString();
                    string departureDateString = DateTimeHelper.GetDateString(RealtimeDepartureStamp).ToString();
                    // Only the calendar dates of the departure and the reference time are
                    // compared, so this is true even when the departure is just after midnight.
                    return !currentDateString.Equals(departureDateString);
                }   
            }

            /// <summary>
            /// Gets a value indicating whether the trip is an explanation trip.
            /// </summary>
            public bool IsExplanatoryTrip
            {
                // A trip that has an additional-trip index is never an explanation trip, even if
                // RealTimeExplanation is set.
                get { return this.RealTimeExplanation >= 0 && this.AdditionalTripCalculationIndex < 0; }
            }

            /// <summary>
            /// Initializes the <see cref="Trip"/> class.
            /// </summary>
            public Trip()
            {
                Tickets = new List<Ticket>();
                TariffZones = new List<string>();
                CombinedTariffZones = new List<string>();
                GroupIndex = -1;
                PartialTrips = new List<PartialTrip>();
                ResultIndex = -1;
                ViaIndices = new List<int>();
            }

            /// <summary>
            /// Clears the trip including all partial trips and generic attributes.
            /// </summary>
            ~Trip()
            {
                // The finalizer only drops references, which the garbage collector would release
                // anyway. After it runs, every PartialTrips member throws.
                GenericAttributes = null;

                PartialTrips = null;
            }

            /// <summary>
            /// Adds a partial trip.
            /// </summary>
            /// <param name="pt">Represents a partial trip extracted from client request</param>
            public void AddPartialTrip(PartialTrip pt)
            {
                // The impossible flag is copied onto the leg when it is added. Setting
                // TripImpossible later does not update legs that were already added.
                pt.ParentTripImpossible = this.TripImpossible;
                PartialTrips.Add(pt);
            }

            /// <summary>
            /// Gets the partial trip at index.
            /// </summary>
            /// <param name="index">The location of the expected partial trip.</param>
            /// <returns>A partial trip at expected location (<paramref name="index"/>).</returns>
            public PartialTrip GetPartialTripAt(int index)
            {
                return PartialTrips[index];
            }

            /// <summary>
            /// Adds a ticket at the specified index.
            /// </summary>
            /// <param name="index">Represents the expected index.</param>
            /// <param name="ticket">Represents the ticket that should be added.</param>
            public void AddTicket(int index, Ticket ticket)
            {
                // Insert throws when index is negative or greater than Tickets.Count.
                Tickets.Insert(index, ticket);
            }

            /// <summary>
            /// Adds a ticket at the end of the ticket list.
            /// </summary>
            /// <param name="ticket">Represents the ticket that should be added.</param>
            public void AddTicket(Ticket ticket)
            {
                Tickets.Add(ticket);
            }

            /// <summary>
            /// Remove all the realtime information.
            /// </summary>
            public void ClearRealTime()
            {
                foreach (PartialTrip pt in PartialTrips)
                {
                    pt.ClearRealTime();
                }
            }

            /// <summary>
            /// Copies the trip and all linked partial trips recursively.
            /// </summary>
            /// <returns>
            /// A copy of the trip.
            /// </returns>
            public Trip Copy()
            {
                Trip newTrip = new Trip();

                // ContainsVias is obsolete, but it is still copied so the copy keeps the legacy
                // flag.
                newTrip.ContainsVias = ContainsVias;
                if (GenericAttributes != null)
                {
                    newTrip.GenericAttributes = new Dictionary<string, string>(GenericAttributes);
                }
                newTrip.GroupIndex = GroupIndex;
                newTrip.IsAlternativeTrip = IsAlternativeTrip;
                if (Label != null)
                {
                    // The label is duplicated into a new string instance. The text stays the same.
                    newTrip.Label = new string(Label.ToCharArray());
                }
                newTrip.OptValue = OptValue;
                newTrip.RequestId = RequestId;
                newTrip.ResultIndex = ResultIndex;
                newTrip.SessionId = SessionId;
                // Tag is shared by reference, not cloned.
                newTrip.Tag = Tag;
                // AddData is shared by reference, not cloned.
                newTrip.AddData = AddData;
                if (CombinedTariffZones != null)
                {
                    newTrip.CombinedTariffZones = new List<string>(CombinedTariffZones);
                }
                newTrip.InterchangeCount = InterchangeCount;
                newTrip.TripCategoryKey = TripCategoryKey;
                newTrip.TripImpossible = TripImpossible;
                newTrip.AdditionalTripCalculationIndex = AdditionalTripCalculationIndex;
                newTrip.RealTimeExplanation = RealTimeExplanation;
                newTrip.TariffZones = new List<string>(TariffZones);
                if (ViaIndices != null)
                {
                    newTrip.ViaIndices = new List<int>(ViaIndices);
                }

                foreach (Ticket tc in this.Tickets)
                {
                    // Tickets go through the Ticket copy constructor, so their Attributes
                    // dictionaries are still shared with the source.
                    newTrip.AddTicket(new Ticket(tc));
                }

                foreach (PartialTrip pt in PartialTrips)
                {
                    // TripImpossible is already copied at this point, so every copied leg gets
                    // the same ParentTripImpossible value as the source trip.
                    newTrip.AddPartialTrip(pt.Copy());
                }
                return newTrip;
            }

            /// <summary>
            /// Checks if two object of type <see cref="Trip"> are equal.
            /// </see></summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is Trip))
                {
                    //INVALID OBJECT
                    return false;
                }

                Trip otherTrip = (Trip)obj;
                // Only the legs decide equality, in order. Tickets, labels and indices are
                // ignored, so two trips with the same legs are equal.
                if (this.PartialTripCount != otherTrip.PartialTripCount)
                {
                    return false;
                }

                for (int index = 0; index < this.PartialTripCount; ++index)
                {
                    PartialTrip pt1 = this.GetPartialTripAt(index);
                    PartialTrip pt2 = otherTrip.GetPartialTripAt(index);
                    if (pt1.Equals(pt2) == false)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Gets the hashcode of this object.
            /// </summary>
            public override int GetHashCode()
            {
                int hashcode = 13;
                foreach (PartialTrip pt in PartialTrips)
                {
                    // The hash depends on the leg order and on each leg's hash, which keeps it
                    // consistent with Equals. Overflow wraps around silently, because this code is
                    // not in a checked context.
                    hashcode = (hashcode * 7) + pt.GetHashCode();
                }

                return hashcode;
            }

            /// <summary>
            /// Generates a bounding box/ rectangle around the complete trip.
            /// </summary>
            /// <returns>
            /// A bounding box around the complete trip.
            /// </returns>
            public Rectangle GetBoundingBox()
            {
                // When there are no route points, the box is left inverted, with MaxValue as the
                // minimum and MinValue as the maximum. Callers must treat that as "no extent".
                double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;

                foreach (PartialTrip pt in PartialTrips)
                {
                    // Each leg must have a Route. A leg with a null Route throws here, although
                    // HasRoute tolerates it.
                    foreach (RoutePoint point in pt.Route.Points)
                    {
                        minX = System.Math.Min(minX, point.X);
                        maxX = System.Math.Max(maxX, point.X);
                        minY = System.Math.Min(minY, point.Y);
                        maxY = System.Math.Max(maxY, point.Y);
                    }
                }

                return new Rectangle(minX, minY, maxX, maxY);
            }

            /// <summary>
            /// Extracts the most important report of the trip.
            /// </summary>
            /// <returns>
            /// The most important report out of all the trip reports.
            /// </returns>
            public Com.Evletro.Common.Efa.MobileCommunity.Basic.Report GetMostImportantReport()
            {
                Com.Evletro.Common.Efa.MobileCommunity.Basic.Report mostImportantReport = null;
                foreach (PartialTrip pt in PartialTrips)
                {
                    // Ranking: CANCELED beats HEAVILY_DELAYED, which beats the first report found.
                    // A later CANCELED replaces an earlier one. Reports must be non-null on every
                    // leg.
                    foreach (Com.Evletro.Common.Efa.MobileCommunity.Basic.Report report in pt.Reports)
                    {
                        if (mostImportantReport == null)
                        {
                            mostImportantReport = report;
                        }
                        else if (report.Content.Equals("CANCELED"))
                        {
                            mostImportantReport = report;
                        }
                        else if (report.Content.Equals("HEAVILY_DELAYED") && !mostImportantReport.Content.Equals("CANCELED"))
                        {
                            mostImportantReport = report;
                        }
                    }
                }
                return mostImportantReport;
            }

            /// <summary>
            /// Gets the most important note priority of the trip.
            /// </summary>
            /// <returns>
            /// The most important note out of the all trip notes.
            /// </returns>
            public string GetHighestNotePriority()
            {
                //COLLECT ALL NOTES FROM PARTIAL TRIPS
                List<Note> lsNotes = new List<Note>();
                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    //ADD ALL NOTES OF PARTIAL TRIP
                    lsNotes.AddRange(partialTrip.Notes);
                }

                //SORT NOTES TO CHECK WHICH IS MOST IMPORTANT
                return Note.GetMostImportantNote(lsNotes).Priority;
            }

            /// <summary>
            /// Gets the highest <see cref="PartialTrip"/> occupancy within a trip.
            /// </summary>
            public int GetHighestEFAOccupancy()
            {
                // The result is -1 when the trip has no legs or when no leg reports an occupancy
                // above -1.
                int hOccupancy = -1;

                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    if (partialTrip.EFAOccupancy > hOccupancy)
                    {
                        hOccupancy = partialTrip.EFAOccupancy;
                    }
                }

                return hOccupancy;
            }

            /// <summary>
            /// Checks if the trip has booking information.
            /// </summary>
            public bool HasBookingInformation()
            {
                for (int index = 0; index < PartialTripCount; ++index)
                {
                    PartialTrip pt = GetPartialTripAt(index);

                    if (pt.BookingInfo != null)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks if the trip has notes.
            /// </summary>
            public bool HasNotes()
            {
                for (int index = 0; index < PartialTripCount; ++index)
                {
                    PartialTrip pt = GetPartialTripAt(index);

                    if (pt.Notes.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks if the trip has partial trip tickets.
            /// </summary>
            public bool HasPartialTripTickets()
            {
                foreach (PartialTrip pt1 in this.PartialTrips)
                {
                    if (pt1.Tickets.Count > 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Checks if the trip has reports.
            /// </summary>
            public bool HasReports()
            {
                for (int index = 0; index < PartialTripCount; ++index)
                {
                    PartialTrip pt = GetPartialTripAt(index);
                    if (pt.Reports != null && pt.Reports.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks if the trip has a route.
            /// </summary>
            public bool HasRoute()
            {
                for (int index = 0; index < PartialTripCount; ++index)
                {
                    PartialTrip pt = GetPartialTripAt(index);

                    if (pt.Route != null && pt.Route.NumRoutePoints > 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks if the trip is a partial public transport trip.
            /// </summary>
            public bool IsPartialPublicTransport()
            {
                bool isPartialPublicTransport = false;
                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    int mtoc = partialTrip.Line.MotTypeOrCode;

                    // Codes 99, 100 and 107 count as non-public. Any other code, including 101,
                    // makes the trip partly public.
                    if (!(mtoc == MeansOfTransport.WALK_PT || mtoc == MeansOfTransport.WALK_IT || mtoc == MeansOfTransport.BIKE))
                    {
                        isPartialPublicTransport = true;
                        break;
                    }
                }
                return isPartialPublicTransport;
            }

            /// <summary>
            /// Checks if the trip is a public transport trip.
            /// </summary>
            public bool IsPublicTransport()
            {
                // This is true for an empty trip, because All returns true on an empty sequence.
                return PartialTrips.All(arg => arg.IsPublicTransport || arg.IsArtificialInterchange == true);
            }

            /// <summary>
            /// Checks if the trip is an individual transport trip.
            /// </summary>
            public bool IsIndividualTransportTrip()
            {
                bool isTransportTrip = true;

                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    // Every leg must have a code of 99 or higher. An empty trip counts as
                    // individual transport.
                    if (partialTrip.Line.MotTypeOrCode < 99)
                    {
                        isTransportTrip = false;
                        break;
                    }
                }
                return isTransportTrip;
            }

            /// <summary>
            /// Checks if the trip is a cycle trip.
            /// </summary>
            public bool IsCycleTrip()
            {
                return PartialTrips.Any(p => p.Line.MotTypeOrCode == MeansOfTransport.PARK_BIKE || p.Line.MotTypeOrCode == MeansOfTransport.BIKE);
            }

            /// <summary>
            /// Checks if the trip is only walk trip.
            /// </summary>
            public bool IsWalk()
            {
                bool isWalk = true;
                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    int mtoc = partialTrip.Line.MotTypeOrCode;
                    // Only codes 99 and 100 count as walking. An empty trip counts as a walk.
                    if (mtoc < 99 || mtoc > 100)
                    {
                        isWalk = false;
                        break;
                    }
                }
                return isWalk;
            }

            /// <summary>
            /// Gets the string representation of the trip.
            /// </summary>
            /// <returns>
            /// The string representation of the trip.
            /// </returns>
            public override string ToString()
            {
                // The stamps are read as milliseconds since DateTime.MinValue. With no legs the
                // stamp is -1, which is clamped to zero ticks.
                string date = new DateTime(Math.Max(0L, this.RealtimeDepartureStamp) * TimeSpan.TicksPerMillisecond).ToString("d");
                string departure = new DateTime(Math.Max(0L, this.RealtimeDepartureStamp) * TimeSpan.TicksPerMillisecond).ToString("t");
                string arrival = new DateTime(Math.Max(0L, this.RealtimeArrivalStamp) * TimeSpan.TicksPerMillisecond).ToString("t");
                // The interchange count shown is the number of legs minus one. It does not use
                // InterchangeCount, and artificial interchanges are counted.
                return date + ": " + departure + " - " + arrival + " (" + (PartialTripCount - 1) + " interchanges) groupIndex="
                        + GroupIndex + " isAlternativeTrip=" + IsAlternativeTrip + " optVal=" + OptValue;
            }

            /// <summary>
            /// Gets a string representation of the trip and all linked partial trips.
            /// </summary>
            /// <returns>
            /// A string representation of the trip and all linked partial trips.
            /// </returns>
            public string ToDetailedString()
            {
                string s = "";
                for (int i = 0; i < this.PartialTripCount; ++i)
                {
                    PartialTrip pt = this.PartialTrips[i];
                    s += pt.ToString();
                    if (i < this.PartialTripCount - 1)
                    {
                        s += "\n";
                    }
                }

                return s;
            }

            /// <summary>
            /// Creates a trip from a json object.
            /// </summary>
            /// <param name="json">A json object.</param>
            /// <returns>
            /// The trip read from the json object, or null if it contains no partial trips.
            /// </returns>
            public static Trip FromJSON(JObject json)
            {
                // A missing "partialTrips" key gives null. The "tickets" and "tariffzones" keys
                // are still required, because a missing one throws on the cast.
                if (json["partialTrips"] == null)
                    return null;

                Trip trip = new Trip();

                foreach (JToken jPartialTrip in ((JArray)json["partialTrips"]).Children())
                {
                    PartialTrip partialTrip = PartialTrip.FromJSON((JObject)jPartialTrip);
                    // The new trip still has TripImpossible false, so the legs are marked
                    // possible.
                    trip.AddPartialTrip(partialTrip);
                }

                foreach (JToken jTicket in ((JArray)json["tickets"]).Children())
                {
                    Ticket ticket = Ticket.FromJSON((JObject)jTicket);
                    trip.Tickets.Add(ticket);
                }

                foreach (JToken jTariffZone in ((JArray)json["tariffzones"]).Children())
                {
                    trip.TariffZones.Add((string)jTariffZone);
                }

                return trip;
            }

            /// <summary>
            /// Converts all trip information in a json object.
            /// </summary>
            /// <returns>
            /// A json object of all trip information.
            /// </returns>
            public JObject ToJSON()
            {
                JObject jTrip = new JObject();

                JArray jPartialTrips = new JArray();
                foreach (PartialTrip partialTrip in PartialTrips)
                {
                    JObject jPartialTrip = partialTrip.ToJSON();
                    jPartialTrips.Add(jPartialTrip);
                }
                // Only legs, tickets and tariff zones are written. Labels, indices, session data
                // and AddData are not stored in the JSON.
                jTrip.Add("partialTrips", jPartialTrips);

                JArray jTickets = new JArray();
                foreach (Ticket ticket in Tickets)
                {
                    JObject jTicket = ticket.ToJSON();
                    jTickets.Add(jTicket);
                }
                jTrip.Add("tickets", jTickets);

                JArray jTariffZones = new JArray();
                foreach (string tariffZone in TariffZones)
                {
                    jTariffZones.Add(tariffZone);
                }
                jTrip.Add("tariffzones", jTariffZones);

                return jTrip;
            }

        }
    }

}
