using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Mdv.CoordTrafo;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Runtime.Serialization;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Efa.Basic
{
    [DataContract]
	public class Odv
    {
        #region Enums
        public enum RealtimeStatus
        {
            TripCancelled = 0, // Trip selbst wird als Ganzes aufgehoben
            ExtraTrip, // Trip wird zusätzlich (außerplanma?ig) gefahren
            ExtraStop, // Haltestelle wird zusätzlich (außerplanma?ig) angefahren
            NoCallAtStop, // Haltestelle wird (planma?ig) nicht angefahren
            ArrivalCancelled, // Ankunft an der Haltestelle entfällt
            DepartureCancelled, // Fahrt ab der Haltestelle entfällt
            RealtimeStatus_Unknown,
            Monitored
        };

        public static string RealtimeStatusKey(RealtimeStatus s)
        {
            switch (s)
            {
                case RealtimeStatus.ArrivalCancelled:
                    return "ARRIVAL_CANCELLED";
                case RealtimeStatus.DepartureCancelled:
                    return "DEPARTURE_CANCELLED";
                case RealtimeStatus.ExtraStop:
                    return "EXTRA_STOP";
                case RealtimeStatus.ExtraTrip:
                    return "EXTRA_TRIP";
                case RealtimeStatus.NoCallAtStop:
                    return "NO_CALL_AT_STOP";
                case RealtimeStatus.TripCancelled:
                    return "TRIP_CANCELLED";
                case RealtimeStatus.RealtimeStatus_Unknown:
                    return "UNKNOWN";
                case RealtimeStatus.Monitored:
                    return "MONITORED";
                default:
                    return null;
            }
        }

        /// <summary>
        /// This reverses RealtimeStatusKey. Strings that match no key, as well as null, return null
        /// instead of throwing.
        /// </summary>
        public static RealtimeStatus? RealtimeStatusParse(string s)
        {
            if (RealtimeStatusKey(RealtimeStatus.DepartureCancelled).Equals(s))
                return RealtimeStatus.DepartureCancelled;
            if (RealtimeStatusKey(RealtimeStatus.ArrivalCancelled).Equals(s))
                return RealtimeStatus.ArrivalCancelled;
            if (RealtimeStatusKey(RealtimeStatus.NoCallAtStop).Equals(s))
                return RealtimeStatus.NoCallAtStop;
            if (RealtimeStatusKey(RealtimeStatus.ExtraStop).Equals(s))
                return RealtimeStatus.ExtraStop;
            if (RealtimeStatusKey(RealtimeStatus.ExtraTrip).Equals(s))
                return RealtimeStatus.ExtraTrip;
            if (RealtimeStatusKey(RealtimeStatus.TripCancelled).Equals(s))
                return RealtimeStatus.TripCancelled;
            if (RealtimeStatusKey(RealtimeStatus.RealtimeStatus_Unknown).Equals(s))
                return RealtimeStatus.RealtimeStatus_Unknown;
            if (RealtimeStatusKey(RealtimeStatus.Monitored).Equals(s))
                return RealtimeStatus.Monitored;
            return null;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The value -1 marks fields as unset. Many checks depend on it, such as
        /// HasValidCoordinates, EqualsForEFA and the POI branch of GetParameterString.
        /// </summary>
        public Odv()
        {
            MapName = DEFAULT_MAP_TYPE;
            Accuracy = -1;
            AdditionalStopInfo = new AdditionalStopInformation();
            Attributes = new Dictionary<string, string>();
            AvailableMots = new List<int>();
            CorrespondingLineMotCode = -1;
            CorrespondingLineMotType = -1;
            CoordX = -1;
            CoordY = -1;
            // double.MinValue marks an unknown elevation, because -1 is a real height.
            Elevation = double.MinValue;
            Id = "";
            IndoorInstruction = new List<TurnInstruction>();
            IsVisible = true;
            MajorMot = -1;
            Omc = -1;
            PlaceID = -1;
            PlannedTime = -1;
            PoolIndex = -1;
            RealTime = -1;
            ServingLines = new List<Line>();
            Tags = new List<string>();
            TariffZones = new List<string>();
            Type = TYPE_ODV_COORD;
        }

        public Odv(double x, double y) : this()
        {
            CoordX = x;
            CoordY = y;
        }

	    public Odv(string mapName) : this()
        {
            MapName = mapName;
        }

        /// <summary>
        /// DataContract deserialization does not run constructors. This hook sets the same defaults
        /// as the constructor so that missing members come out at -1 or as empty collections rather
        /// than 0 or null. Elevation is not set here.
        /// </summary>
        [OnDeserializing()]
        public void OnDeserializing(StreamingContext context)
        {
            MapName = DEFAULT_MAP_TYPE;
            Accuracy = -1;
            AdditionalStopInfo = new AdditionalStopInformation();
            Attributes = new Dictionary<string, string>();
            AvailableMots = new List<int>();
            CorrespondingLineMotCode = -1;
            CorrespondingLineMotType = -1;
            CoordX = -1;
            CoordY = -1;
            Id = "";
            IndoorInstruction = new List<TurnInstruction>();
            IsVisible = true;
            IsRealtimeMonitored = false;
            Level = 0;
            MajorMot = -1;
            Omc = -1;
            PlaceID = -1;
            PlannedTime = -1;
            PoolIndex = -1;
            RealTime = -1;
            ServingLines = new List<Line>();
            Tags = new List<string>();
            TariffZones = new List<string>();
            Type = TYPE_ODV_COORD;
        }
        #endregion

        #region Gets and Sets
        [DataMember]
        public Dictionary<string, string> Attributes { get; set; }
        /// <summary>
        /// The zip code and city plus zone. Actually we are fetching the following:
        /// ODVAddition.postCode
        /// </summary>
        [DataMember]
        public string AdditionalName { get; set; }
        [DataMember]
        public AdditionalStopInformation AdditionalStopInfo { get; set; }
        /// <summary>
        /// Return the name of the area. Actually we are fetching the following:
        /// ODVAddition.area
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// Mots according to EFA-ModeType
        /// </summary>
        public List<int> AvailableMots { get; private set; }
        /// <summary>
        /// Mots according to EFA-ModeType
        /// </summary>
        public List<int> AvailableMotsOfAssignedStops { get; private set; }
        
        /// <summary>
        /// Returns whichever of mot type or mot code is set, with the preferred one chosen by
        /// configuration. Both -1 and int.MaxValue count as unset. The other value is returned even
        /// if it is also unset.
        /// </summary>
        public int CorrespondingLineMotTypeOrCode
        {
            get
            {
                if (AppConfig.Instance.ForceUsingTypeAsMOT)
                {
                    if (CorrespondingLineMotType == int.MaxValue || CorrespondingLineMotType == -1)
                        return CorrespondingLineMotCode;
                    else
                        return CorrespondingLineMotType;
                }
                else
                {
                    if (CorrespondingLineMotCode == int.MaxValue || CorrespondingLineMotCode == -1)
                        return CorrespondingLineMotType;
                    else
                        return CorrespondingLineMotCode;
                }                    
            }
            
            
        }
        /// <summary>
        /// Additional informations for the vehicle sharing provider, charging station or park and ride leg.
        /// </summary>
        [DataMember]
        public CoordInfoDetails CoordInfoDetail { get; set; }
        /// <summary>
        /// The x-Component. The range is based on the type attribute depending on Odv-System (else the default type value 'WGS84[DD.ddddd]' specified by efa is used).
        /// Actuall we are fetching the following:
        /// ODV.x
        /// </summary>
        [DataMember]
        public double CoordX { get; set; }
        /// <summary>
        /// The y-Component. The range is based on the type attribute depending on Odv-System (else the default type value 'WGS84[DD.ddddd]' specified by efa is used).
        /// Actuall we are fetching the following:
        /// ODV.y
        /// </summary>
        [DataMember]
        public double CoordY { get; set; }
        /// <summary>
        /// Returns the coordinates as a longitude/latitude pair. Only "MRCV" is transformed; every
        /// other map name is returned as stored.
        /// </summary>
        public double[] LongLat
        {
            get
            {
                double[] r = null;
                if ("MRCV".Equals(MapName))
                {
                    double[] longLat = new double[] { CoordX, CoordY };
                    CoordTrafo.Instance.Transform(MapName, longLat, out r);
                }
                else
                {
                    r = new double[] { CoordX, CoordY };
                }
                return r;
            }
        }
        public Point[] Coords { get; set; }
        /// <summary>
        /// The description of the availability of an waiting object. Actuall we are fetching the following:
        /// ODVAddition.desc
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// The platform that is used in conjunction with the GIS data.
        /// </summary>
        [DataMember]
        public string DIVAPlatform { get; set; }
        /// <summary>
        /// Return the elevation in meters. Actually we are fetching the following:
        /// ODV.elev

        [DataMember]
        public double Elevation { get; set; }

        /// <summary>
        /// Return a foreign key that contains mostly a concatination of the Name, PlaceName and coordinates. Actually we are fetching the following:
        /// ODV.foreignKey
        /// </summary>
        public string ForeignKey { get; set; }

        [DataMember]
        private string _iconName;
        public string IconName
        {
            get
            {
               
                // With no explicit icon, the name is derived from the type. gis_point objects add
                // their lowercased draw class. Example: a draw class of "Tram" gives
                // "gis_point_tram".
                if(_iconName == null)
                {
                    if(this.Type.Equals("gis_point") && Attributes.ContainsKey("GIS_DRAW_CLASS"))
                    {
                        return Type + "_" + Attributes["GIS_DRAW_CLASS"].ToLower();
                    }
                    else
                    {
                        return Type;
                    }
                }
                    
                
                return _iconName;
            }
            set { _iconName = value; }
        }
        /// <summary>
        /// Return the id. Actually we are fetching the following:
        /// ODVStop.id (only Stops) 
        /// ODV.id (all others)
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        /// <summary>
        /// Indoor routing instructions.
        /// </summary>
        public List<TurnInstruction> IndoorInstruction { get; private set; }
        /// <summary>
        /// Wether the current object is visible at efa or not.
        /// </summary>
        public bool IsVisible { get; set; }
        /// <summary>
        /// Whether a PIS instruction or MessagePoll indicates that the object is visited by a dummy trip or not. Actually we are fetching the following:
        /// ODVStop.isDummy (also for backward compatibility ODVStop.dummy)
        /// </summary>
        [DataMember]
        public bool IsDummy { get; set; }
        /// <summary>
        /// Whether a trip with realtime data exists at the stop or not. Actually we are fetching the following:
        /// ODVStop.hasRealtime
        /// </summary>
        [DataMember]
        public bool IsRealtimeMonitored { get; set; }
        /// <summary>
        /// Return the building level as integer. Actually we are fetching the following:
        /// ODV.niveau
        /// </summary>
        [DataMember]
        public int Level { get; set; }
        /// <summary>
        /// An array of links
        /// </summary>
        public List<Link> Links { get; private set; }
        /// <summary>
        /// Return the name of the map including the range. This value is required to display the coordinate correctly on the map.
        /// </summary>
        [DataMember]
        public string MapName { get; set; }
        /// <summary>
        /// Represents the matching quality between the search input and this location. 
        /// Affects just ODVPoi, ODVStop and ODVAdress
        /// </summary>
        public int MatchQuality { get; set; }
        /// <summary>
        /// Contains the EFA ModeType of the first ServingLine if there is any.
        /// Actuall we are fetching the following:
        /// ODVStop.mot
        /// </summary>
        [DataMember]
        public int MajorMot { get; set; }
        public string NameWithPlatform
        {
            get
            {
                if (PlatformString != null)
                {
                    return Name + " " + PlatformString;
                }
                else
                {
                    return Name;
                }
            }
        }
        private string _name;
        /// <summary>
        /// Return the name. Actually we are fetching the following:
        /// ODV.name->n (!=null)
        /// ODV.name->value->v 
        /// ODV.value->v 
        /// </summary>
        [DataMember]
        public string Name
        {
            // The number translation runs on every read, and Copy then stores the translated
            // value. The stored field itself is left unchanged.
            get => I18n.I18n.TranslateNumbers(_name);
            set => _name = value;
           
        }
        /// <summary>
        /// This is the  vehicle licence number. EFA returns this only if the desired result is based one of the license number.
        /// </summary>
        [DataMember]
        public string PlateCode { get; set; }
        /// <summary>
        /// The first part of the place key to search in the place.xml. Actually we are fetching the following
        /// ODV.omc
        /// </summary>
        [DataMember]
        public int Omc { get; set; }
        /// <summary>
        /// The second part of the place key to search in the place.xml. Actually we are fetching the following
        /// ODV.placeID
        /// </summary>
        [DataMember]
        public int PlaceID { get; set; }
        private string _placeName;
        /// <summary>
        /// Return the locality. Actually we are fetching the following:
        /// ODV.place->n (!=null)
        /// ODV.place->value->v 
        /// ODV.place->v 
        /// </summary>
        [DataMember]
        public string PlaceName
        {
            get => _placeName;
            set
            {
                // Null is stored as is. Otherwise line breaks are replaced with spaces so the
                // place name stays on one line.
                if (value is null)
                {
                    _placeName = value;
                    return;
                }
                string placeName = value.Replace(Environment.NewLine, " ");
                _placeName = placeName;
            }
        }
        /// <summary>
        /// Return the planed arrival or departure time in miliseconds.
        /// Actually we are fetching the following:
        /// ODVStop.plannedTime

        [DataMember]
        public long PlannedTime { get; set; }
        /// <summary>
        /// {deprecated} EFA 10.2 ggf nötig
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        private string _platformString;
        /// <summary>
        /// Return the platform part of the name as string. Actually we are fetching the following:
        /// ODVStop.platform->n (!=null)
        /// ODVStop.platform->value->v 
        /// ODVStop.platform->v 
        /// ODVStop.platform (!=null)
        /// </summary>
        [DataMember]
        public string PlatformString
        {
            get => I18n.I18n.TranslateNumbers(_platformString);
            set => _platformString = value;
         
        }
        private string _platformStringShort;
        /// <summary>
        /// Newer EFA versions also return the short platform name.
        /// </summary>
        [DataMember]
        public string PlatformStringShort
        {
            get => I18n.I18n.TranslateNumbers(_platformStringShort);
            set => _platformStringShort = value;
        }
        /// <summary>
        /// Each odv result has a index that maps the pool result list.
        /// </summary>
        [DataMember]
        public int PoolIndex { get; set; }
        /// <summary>
        /// Return the real arrival or departure time.
        /// Actually we are fetching the following:
        /// ODVStop.realTime

        [DataMember]
        public long RealTime { get; set; }
        /// <summary>
        /// The serving lines for a specific stop.
        /// This is only used in the Line Search.
        /// </summary>
        public List<Line> ServingLines { get; set; }
        /// <summary>
        /// Return the StatelessID. Actually we are fetching the following:
        /// ODV.stateless
        /// </summary>
        [DataMember]
        public string StatelessID { get; set; }
        /// <summary>
        /// If the outcome of an itdTripRequest calculation is not a standard trip leg but used the DB-Service to complete one trip
        /// than it is possible that the Trip object has a list with tags, where the name of the service is written.
        /// <pre>
        /// &lt;itdTag&gt;NrwDB&lt;/itdTag&gt;
        /// </pre>
        /// </summary>
        [DataMember]
        public List<string> Tags { get; set; }
        /// <summary>
        /// The informations about the tariff zones passed by this leg
        /// </summary>
        public List<string> TariffZones { get; private set; }
        /// <summary>
        /// Return the type. Actually we are fetching the following:
        /// ODV.type
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        #endregion

        #region Full Name Gets
        public string FullName
        {
            get
            {
                return AppConfig.Instance.OdvNamingCustomizer.GetFullName(this);
            }
        }
        public string FullNameWithPlatform
        {
            get
            {
                return AppConfig.Instance.OdvNamingCustomizer.GetFullNameWithPlatform(this);
            }
        }
        #endregion

        #region Output Gets

        public string RoutedDistanceToOrigin { get; internal set; }

        /// <summary>
        /// Indicator for the Android Client to see if the Odv was successfully parsed or not
        /// </summary>
        [DataMember]
        public bool Corrupted { get; internal set; }

        public double Accuracy { get; set; } = -1d;

        [DataMember]
        public int CorrespondingLineMotCode { get; set; } = -1;

        [DataMember]
        public int CorrespondingLineMotType { get; set; } = -1;

        #endregion

        #region Add Infos
        /// <summary>
        /// This is process-wide: setting it changes the parameter strings of every Odv object.
        /// </summary>
        public static bool IGNORE_STATELESS_ID = false;

        public void AddAvailableMot(int mot)
        {
            if (AvailableMots == null) AvailableMots = new List<int>();
            if (!AvailableMots.Contains(mot)) AvailableMots.Add(mot);
        }

        public void AddAvailableMotOfAssignedStop(int mot)
        {
            if (AvailableMotsOfAssignedStops == null) AvailableMotsOfAssignedStops = new List<int>();
            if (!AvailableMotsOfAssignedStops.Contains(mot)) AvailableMotsOfAssignedStops.Add(mot);
        }

        public void AddLink(Link link)
        {
            if (Links == null)
                Links = new List<Link>();
            Links.Add(link);
        }

        /// <summary>
        /// Just adds the provided tariff zone.
        /// </summary>
        /// <param name="tariffZone">The tariff zone.</param>
        public void AddTariffZone(string tariffZone)
        {
            if (TariffZones == null)
                TariffZones = new List<string>();
            TariffZones.Add(tariffZone);
        }

        /// <summary>
        /// Unlike the other Add methods, this one does not create the list when it is missing, so
        /// it throws if Tags has been set to null.
        /// </summary>
        public void AddTag(string tag)
        {
            Tags.Add(tag);
        }

        #endregion        

        #region Overrides

        /// <summary>
        /// Resets the object to plan-only data. RealTime falls back to PlannedTime, and zero delays
        /// make the arrival and departure real times equal to the planned ones.
        /// </summary>
        internal void ClearRealTime()
        {
            IsRealtimeMonitored = false;
            RealTime = PlannedTime;
            if (AdditionalStopInfo != null)
            {
                AdditionalStopInfo.ArrivalDelay = 0;
                AdditionalStopInfo.DepartureDelay = 0;
            }
        }

        public override bool Equals(object other)
        {
            // Equality ignores Name, PlatformString and the realtime values. GetHashCode leaves
            // Name and PlatformString out as well, so two objects that are Equal share a hash code.
            return other is Odv && this.EqualsIgnoreName((Odv)other);
        }

        /// <summary>
        /// This method should decide if the two candidates can be equal in the context of an efa request. The normal Equals method is rather used for the cache mechanism to see if the data is still the same than before.
        /// </summary>
        /// <param name="other">The odv object to compare</param>
        public bool EqualsForEFA(Odv other)
        {
            if (other == null)
                return false;
            if (Type.Equals(other.Type))
            {
                if (Type.Equals(Odv.TYPE_ODV_CURRENT_POSITION))
                    return true;
                // Contacts match on Name and PlaceName. This throws if Name is null on this
                // object.
                if (Type.Equals(Odv.TYPE_ODV_CONTACT) && other.Type.Equals(Odv.TYPE_ODV_CONTACT)
                        && Name.Equals(other.Name) && string.Equals(PlaceName, other.PlaceName))
                    return true;
                if (Type.Equals(Odv.TYPE_ODV_STOP) || Type.Equals(Odv.TYPE_ODV_ANY_STOP) || Type.Equals(Odv.TYPE_ODV_POI) || Type.Equals(Odv.TYPE_ODV_ANY_POI) || 
                    Type.Equals(Odv.TYPE_ODV_POI_AREA) || Type.Equals(Odv.TYPE_ODV_POI_POINT) || Type.Equals(Odv.TYPE_ODV_ADDRESS) || Type.Equals(Odv.TYPE_ODV_STREET))
                {
                    // Stops, POIs, addresses and streets count as the same place when they would
                    // send the same request parameters. The usage string "equalsForEfa" keeps the
                    // StatelessID branch out of GetParameterString, so two objects that differ
                    // only in their stateless id still compare equal.
                    return GetParameterString("equalsForEfa").Equals(other.GetParameterString("equalsForEfa"));
                }
                if (Type.Equals(Odv.TYPE_ODV_LOCATION) && CoordX == other.CoordX && CoordY == other.CoordY)
                {
                    return true;
                }
            }
            // This is a fallback for any two types, including two different ones. Matching
            // coordinates are enough, but -1 on either axis is the unset value from the
            // constructor and never counts as a match.
            if (CoordX != -1 && CoordY != -1 && CoordX == other.CoordX && CoordY == other.CoordY)
                return true;

            if (AppConfig.Instance.Workaround_EqualsForEfa_CompareBusPointAndStop)
            {
                if ((Type.Equals(Odv.TYPE_ODV_STOP) && other.Type.Equals(Odv.TYPE_ODV_BUS_POINT)) || (Type.Equals(Odv.TYPE_ODV_BUS_POINT) && other.Type.Equals(Odv.TYPE_ODV_STOP))) 
                {
                    return GetParameterString("equalsForEfa").Equals(other.GetParameterString("equalsForEfa"));
                }
            }

            return false;
        }

        public bool EqualsIgnoreName(Odv other)
        {
            if (other == null)
                return false;
            if (!Type.Equals(other.Type))
                return false;

            // Id starts out as "" but can be set to null, for example by FromJSON when "id" is
            // missing. Type and Id are dereferenced without a null check, so a null Type or Id on
            // this object throws here.
            if (!Id.Equals(other.Id))
                return false;
            if (CoordX != other.CoordX)
                return false;
            if (CoordY != other.CoordY)
                return false;
            if (Omc != other.Omc)
                return false;
            if (PlaceID != other.PlaceID)
                return false;

            if (PoolIndex != other.PoolIndex)
                return false;

            // MapName and PlaceName are compared so that null equals only null. Two nulls match,
            // while null against any value does not.
            if (MapName != null && other.MapName == null || MapName == null && other.MapName != null)
            {
                return false;
            }
            if (MapName != null && !MapName.Equals(other.MapName))
            {
                return false;
            }
            if (PlaceName != null && other.PlaceName == null || PlaceName == null && other.PlaceName != null)
            {
                return false;
            }
            if (PlaceName != null && !PlaceName.Equals(other.PlaceName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This is a partial deep copy. The lists, the attributes and the serving lines are
        /// rebuilt. AdditionalStopInfo and CoordInfoDetail are shared with the original, so
        /// realtime changes on one object show up on the other.
        /// </summary>
        public Odv Copy()
        {
            Odv copiedOdv = new Odv();
            copiedOdv.AdditionalStopInfo = AdditionalStopInfo;
            copiedOdv.AdditionalName = AdditionalName;
            copiedOdv.Area = Area;
            if (AvailableMots != null)
            {
                foreach (int item in AvailableMots)
                {
                    copiedOdv.AddAvailableMot(item);
                }
            }
            if (AvailableMotsOfAssignedStops != null)
            {
                foreach (int item in AvailableMotsOfAssignedStops)
                {
                    copiedOdv.AddAvailableMotOfAssignedStop(item);
                }
            }
            if (Attributes != null)
            {
                foreach (string key in Attributes.Keys)
                {
                    copiedOdv.Attributes.AddOrReplace(key, Attributes[key]);
                }
            }
            copiedOdv.CorrespondingLineMotType = CorrespondingLineMotType;
            copiedOdv.CorrespondingLineMotCode = CorrespondingLineMotCode;
            copiedOdv.CoordX = CoordX;
            copiedOdv.CoordY = CoordY;            
            copiedOdv.Level = Level;
            copiedOdv.ForeignKey = ForeignKey;
            copiedOdv.IsRealtimeMonitored = IsRealtimeMonitored;
            copiedOdv.CoordInfoDetail = CoordInfoDetail;
            copiedOdv.Description = Description;
            copiedOdv.Id = Id;
            // Copying through IconName stores the derived name too, so the copy keeps the icon
            // even if its Type or attributes later change.
            copiedOdv.IconName = IconName;
            if (IndoorInstruction != null)
            {
                foreach (TurnInstruction item in IndoorInstruction)
                {
                    copiedOdv.IndoorInstruction.Add(item);
                }
            }
            copiedOdv.IsVisible = IsVisible;
            if (Links != null)
            {
                foreach (Link item in Links)
                {
                    copiedOdv.AddLink(item);
                }
            }
            copiedOdv.MajorMot = MajorMot;
            copiedOdv.MapName = MapName;
            copiedOdv.MatchQuality = MatchQuality;
            copiedOdv.Name = Name;
            copiedOdv.PlateCode = PlateCode;
            copiedOdv.Omc = Omc;
            copiedOdv.PlaceID = PlaceID;
            copiedOdv.PlaceName = PlaceName;
            copiedOdv.PoolIndex = PoolIndex;
            copiedOdv.PlatformString = PlatformString;
            copiedOdv.PlatformStringShort = PlatformStringShort;
            // Platform receives PlatformString, not the original's Platform value.
            copiedOdv.Platform = PlatformString;
            copiedOdv.PlannedTime = PlannedTime;
            copiedOdv.RealTime = RealTime;
            if (ServingLines != null)
            {
                copiedOdv.ServingLines = new List<Line>();
                foreach (Line item in ServingLines)
                {
                    copiedOdv.ServingLines.Add(item.Copy());
                }
            }
            copiedOdv.StatelessID = StatelessID;
            copiedOdv.Corrupted = Corrupted;
            if (Tags != null)
            {
                foreach (string item in Tags)
                {
                    copiedOdv.Tags.Add(item);
                }
            }
            if (TariffZones != null)
            {
                foreach (string item in TariffZones)
                {
                    copiedOdv.AddTariffZone(item);
                }
            }
            copiedOdv.Type = Type;
            return copiedOdv;
        }
        /// <summary>
        /// Return the distance as integer between coordinate of this Odv and the other coordinate. The MapName will be ignored!
        /// </summary>
        /// <param name="other">The other coordinate</param>
        /// <returns>Returns -1 on error</returns>
        public int DistanceTo(float x, float y)
        {
            return DistanceTo(Convert.ToDouble(x), Convert.ToDouble(y));
        }
        /// <summary>
        /// Return the distance as integer between coordinate of this Odv and the other coordinate. The MapName will be ignored!
        /// </summary>
        /// <param name="other">The other coordinate</param>
        /// <returns>Returns -1 on error</returns>
        public int DistanceTo(double x, double y)
        {
            // Coordinates in "MRCV" are first transformed to WGS84. Spherical distance is then
            // computed in kilometres and scaled to whole metres. Any other map name is treated as
            // planar, and the Euclidean distance is truncated to an int.
            int distance = -1;
            String mapName = MapName;
            double[] xy1 = null;
            double[] xy2 = null;
            if ("MRCV".Equals(MapName))
            {
                mapName = "WGS84[DD.ddddd]";
                double[] longLat1 = new double[] { CoordX, CoordY };
                CoordTrafo.Instance.Transform(MapName, longLat1, out xy1);
                double[] longLat2 = new double[] { x, y };
                CoordTrafo.Instance.Transform(MapName, longLat2, out xy2);
            }
            else
            {
                xy1 = new double[] { CoordX, CoordY };
                xy2 = new double[] { x, y };
            }
            // This throws if MapName is null.
            if (mapName.Equals("WGS84[DD.ddddd]"))
            {
                // Example: a result of 1.2345 from GeoHelper becomes 1234 metres, because the cast
                // truncates.
                distance = (int)(1000*GeoHelper.DistanceBetween(xy1[0], xy1[1], xy2[0], xy2[1]));
            }
            else
            {
                double dx = xy1[0] - xy2[0];
                double dy = xy1[1] - xy2[1];
                distance = (int)Math.Sqrt(dx * dx + dy * dy);
            }
            return distance;
        }
        /// <summary>
        /// Returns the not square-rooted distance! If a square root is needed use <see cref="DistanceTo(double, double)"/> instead.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>Returns the not squared rooted distance and -1 on error!</returns>
        public double DistanceSquaredUnsafe(double x, double y)
        {
            double dx = CoordX - x;
            double dy = CoordY - y;
            return (dx * dx + dy * dy);
        }
        /// <summary>
        /// Return the distance as integer between coordinate of this Odv and the other coordinate. The MapName will be ignored!
        /// </summary>
        /// <param name="other">The other coordinate</param>
        /// <returns>Returns -1 on error</returns>
        public int DistanceTo(Odv other)
        {
            // The only explicit -1 result is for a null argument. A distance of 0 means the points
            // coincide.
            if (other == null)
                return -1;
            int distance = 0;
            string mapName = MapName;
            double[] xy1 = null;
            double[] xy2 = null;
            if ("MRCV".Equals(MapName))
            {
                mapName = "WGS84[DD.ddddd]";
                double[] longLat1 = new double[] { CoordX, CoordY };
                CoordTrafo.Instance.Transform(MapName, longLat1, out xy1);
            }
            else
            {
                xy1 = new double[] { CoordX, CoordY };
            }
            // When the two map names differ, the other point is converted into this object's
            // reference system, so both points are in the same units before measuring.
            if (!mapName.Equals(other.MapName))
            {
                double[] longLat2 = new double[] { other.CoordX, other.CoordY };
                if ("WGS84[DD.ddddd]".Equals(mapName))
                {
                    CoordTrafo.Instance.Transform(other.MapName, longLat2, out xy2);
                }
                else
                {
                    CoordTrafo.Instance.Transform(other.MapName, longLat2, mapName, out xy2);
                }
            }
            else
            {
                xy2 = new double[] { other.CoordX, other.CoordY };
            }
            if (mapName.Equals("WGS84[DD.ddddd]"))
            {
                distance = (int)(1000 * GeoHelper.DistanceBetween(xy1[0], xy1[1], xy2[0], xy2[1]));
            }
            else
            {
                double dx = xy1[0] - xy2[0];
                double dy = xy1[1] - xy2[1];
                distance = (int)Math.Sqrt(dx * dx + dy * dy);
            }
            return distance;
        }

        /// <summary>
        /// Splits a metre distance into whole kilometres and the remaining metres. Example: 2345
        /// becomes {2, 345}. A -1 error becomes {0, -1}.
        /// </summary>
        public int[] DistanceToKmAM(Odv other)
        {
            int distanceInM = DistanceTo(other);
            int km = distanceInM / 1000;
            int m = distanceInM % 1000;
            return new int[] { km, m };
        }

        /// <summary>
        /// Check if there is a valid globalId for the Odv object. Actually we are checking the following:
        /// ODVStop.globalId (!=null)
        /// </summary>
        public bool HasGlobalId()
        {
            return AdditionalStopInfo != null && !string.IsNullOrEmpty(AdditionalStopInfo.GlobalId);
        }

        public bool HasPointGlobalId()
        {
            return AdditionalStopInfo != null && !string.IsNullOrEmpty(AdditionalStopInfo.PointGlobalId);
        }

        /// <summary>
        /// The inputTag given here must match exact the same value in itd_tag
        /// If the Trip object has such a tag, true is returned.
        /// </summary>
        /// <returns><code>true</code> if the Trip object contains the itd_tag, <code>false</code> in every other case.</returns>
        public bool HasTag(String tag)
        {
            if (tag == null || Tags == null)
            {
                return false;
            }
            return Tags.Contains(tag);
        }
        /// <summary>
        /// The mode sharing providers will be handled relativly nondestructiv by EFA.
        /// Thus we need the information to find round trips and stuff else.
        /// </summary>
        public bool IsModeSharer()
        {
            // Counts as a sharing provider only when it has a real provider id (not empty and not
            // "-1") and its detail type is STATION or FREEFLOATER. This throws if a provider id is
            // set but the detail Type is null.
            if(CoordInfoDetail?.ProviderID!=null && !string.IsNullOrEmpty(CoordInfoDetail.ProviderID) && CoordInfoDetail.ProviderID != "-1" && (CoordInfoDetail.Type.Equals("STATION") || CoordInfoDetail.Type.Equals("FREEFLOATER")))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Odv is a ChargingStation when some charging station values are set in attr
        /// </summary>
        ///
        public bool IsChargingStation()
        {
            if (CoordInfoDetail?.ChargingStation != null)
            {
                return true;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// POIs can be 'any_poi', 'poi_area', 'poi_point'
        /// This method returns true in all those cases
        /// </summary>
        /// <returns></returns>
        public bool IsPoi()
        {
            if(TYPE_ODV_ANY_POI.Equals(Type) || TYPE_ODV_POI.Equals(Type) || TYPE_ODV_POI_AREA.Equals(Type) || TYPE_ODV_POI_POINT.Equals(Type))
            {
                return true;
            } else
            {
                return false;
            }
        }

        public bool IsStop()
        {
            if(TYPE_ODV_STOP.Equals(Type) || TYPE_ODV_ANY_STOP.Equals(Type))
            {
                return true;
            }
            return false;
        }

        public bool IsParkObj()
        {
            // Objects without attributes are never treated as park objects, whatever their Type.
            if (Attributes == null)
                return false;

            if (Type.Equals(Odv.TYPE_ODV_PARKING))
                return true;
            if (Type.Equals(Odv.TYPE_ODV_PARK_AND_RIDE))
                return true;
            if (Type.Equals(Odv.TYPE_ODV_BIKE_AND_RIDE))
                return true;
            if (Type.Equals(Odv.TYPE_ODV_CHARGING_STATION))
                return true;
            return false;
        }

        public bool HasValidCoordinates()
        {
            // Both -1 (unset) and 0 count as invalid, so a point lying exactly on an axis is
            // rejected.
            if (CoordX != -1 && CoordY != -1 && CoordX != 0 && CoordY != 0)
                return true;
            return false;
        }
        /// <summary>
        /// Use this method to generate the usage specific parameter string.
        /// </summary>
        /// <param name="usage">Identify how you will use the String - Consider that </param>
        /// <returns>The parameter string</returns>
	    public string GetParameterString(string usage)
        {
            // The active profile decides the encoding and which identifier wins. The branches run
            // in priority order: point global id, global id, stateless id, plain id, and then
            // per-type formats. Only the first branch that applies is used.
            string URLEncoding = ProfileManager.Instance.GetActiveEfa().URLEncoding;
            var sb = new StringBuilder();
            if (Type == null)
            {
                EvletroLogger.e("Could not generate odv parameter string, because the type is not set: " + ToString());
                // A missing Type returns an empty string rather than throwing, so callers can
                // receive "".
                return sb.ToString();
            }

            if (ProfileManager.Instance.GetActiveEfa().UsePointGlobalId && !string.IsNullOrEmpty(AdditionalStopInfo?.PointGlobalId))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(AdditionalStopInfo.PointGlobalId, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (ProfileManager.Instance.GetActiveEfa().UseGlobalId && !string.IsNullOrEmpty(AdditionalStopInfo?.GlobalId))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(AdditionalStopInfo.GlobalId, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (!IGNORE_STATELESS_ID && !string.IsNullOrEmpty(StatelessID) && !usage.Equals("equalsForEfa"))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(StatelessID, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (ProfileManager.Instance.GetActiveEfa().UseId && !string.IsNullOrEmpty(Id))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(Id, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (Type.Equals(TYPE_ODV_ANY))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(Name, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (Type.Equals(TYPE_ODV_CONTACT) && PlaceName != null)
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(PlaceName, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (Type.Equals(TYPE_ODV_LOCATOR))
            {
                // Locator and stop ids are appended without URL encoding, unlike the ids in the
                // branches above.
                sb.Append("name_" + usage + "=" + Id);
                sb.Append("&type_" + usage + "=locator");
                sb.Append("&poolIndex_" + usage + "=" + PoolIndex);
            }
            else if (Type.Equals(TYPE_ODV_LOCATION))
            {
                // %3A is a URL-encoded ':'. Example: Omc 5 and PlaceID 12 give
                // "place_origin=placeID%3A5%3A12".
                sb.Append("place_" + usage + "=placeID%3A" + Omc + "%3A" + PlaceID);
                sb.Append("&type_" + usage + "=place");
            }
            else if (Type.Equals(TYPE_ODV_STREET))
            {
                // Produces "streetID:<Id>::<Omc>", with an empty field between the two trailing
                // colons.
                sb.Append("name_" + usage + "=streetID%3A" + Id + "%3A%3A" + Omc);
                sb.Append("&type_" + usage + "=address");
            }
            else if (Type.Equals(TYPE_ODV_STOP) || Type.Equals(TYPE_ODV_ANY_STOP))
            {
                /*
                 stop OR any_stop always use the id to search which can be a global id in form of
                 Agency ID- slot 1
                 Area ID - slot 2
                 Point ID - slot 3
                 This is needed for nessesary switching of local dialects and/or global stops
                 */
                sb.Append("name_" + usage + "=" + Id);
                sb.Append("&");
                sb.Append("type_"+usage+"=stop");
            }
            else if ((Type.Equals(TYPE_ODV_POI) || Type.Equals(TYPE_ODV_ANY_POI)) && Omc != -1)
            {
                sb.Append("name_" + usage + "=" + Id);
                sb.Append("&type_" + usage + "=poiID");
                sb.Append("&placeInfo_" + usage + "=" + Omc + "%3A" + PlaceID);
            }
            else if (Type.Equals(TYPE_ODV_CROSSING) || Type.Equals(TYPE_ODV_POSTCODE))
            {
                // A comma is swapped for a dot so that cultures using a decimal comma still
                // produce a dotted number. Example: "8,5" becomes "8.5".
                string x = CoordX.ToString().Replace(',', '.');
                string y = CoordY.ToString().Replace(',', '.');
                sb.Append("name_" + usage + "=coord%3A" + x + "%3A" + y + "%3A" + MapName + "%3A");
                sb.Append(URLEncoder.Encode(Name, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (Type.Equals(TYPE_ODV_ADDRESS) || Type.Equals(Odv.TYPE_ODV_SINGLEHOUSE) || Type.Equals(Odv.TYPE_ODV_BUILDINGNAME))
            {
                string x = CoordX.ToString().Replace(',', '.');
                string y = CoordY.ToString().Replace(',', '.');
                sb.Append("name_" + usage + "=coord%3A" + x + "%3A" + y + "%3A" + MapName + "%3A");
                sb.Append(URLEncoder.Encode(Name, URLEncoding));
                sb.Append("&type_" + usage + "=any");
            }
            else if (Type.Equals(TYPE_ODV_TRIP))
            {
                sb.Append("name_" + usage + "=" + URLEncoder.Encode(Id, URLEncoding));
                sb.Append("&type_" + usage + "=trip");
            }
            else
            {
                // This is the fallback for coord and any unlisted type. It sends the raw
                // coordinates, the map name and the building level.
                string x = CoordX.ToString().Replace(',', '.');
                string y = CoordY.ToString().Replace(',', '.');
                sb.Append("name_" + usage + "=coord%3A" + x + "%3A" + y + "%3A" + MapName + "%3A");
                sb.Append("&type_" + usage + "=any");
                sb.Append("&niveau_" + usage + "=" + Level);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Return the object representation for text outputs (mostly for logging)
        /// </summary>
        public override string ToString()
        {
            string str = "[Odv(" + Type + "): '" + Name + "," + PlaceName + "'";
            str += " stateless='" + StatelessID + "'";
            if (AdditionalStopInfo != null)
            {
                str += " gid='" + AdditionalStopInfo.GlobalId + "'";
            }
            return str + " id=" + Id + " x=" + CoordX + " y=" + CoordY + " level=" + Level + " cs=" + MapName + "]";
        }

        /// <summary>
        /// The hash mixes fields by multiplying by 7 and adding, and int overflow simply wraps
        /// around. Empty or null strings are skipped, so "" and null hash the same way. Example:
        /// with every field hashing to 0, the result is 13*7^7.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + CoordX.GetHashCode();
            hash = (hash * 7) + CoordY.GetHashCode();
            if (Id != null && !Id.Equals(string.Empty))
            {
                hash = (hash * 7) + Id.GetHashCode();
            }
            if (MapName != null && !MapName.Equals(string.Empty))
            {
                hash = (hash * 7) + MapName.GetHashCode();
            }
            hash = (hash * 7) + Omc.GetHashCode();
            hash = (hash * 7) + PlaceID.GetHashCode();
            if (PlaceName != null && !PlaceName.Equals(string.Empty))
            {
                hash = (hash * 7) + PlaceName.GetHashCode();
            }
            hash = (hash * 7) + PoolIndex.GetHashCode();
            if (Type != null && !Type.Equals(string.Empty))
            {
                hash = (hash * 7) + Type.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// This is the hash counterpart to EqualsForEFA and works per type. Types not listed, such
        /// as "any" or "locator", all return the seed 37. Contacts throw if Name is null.
        /// </summary>
        public int GetHashCodeForEfa()
        {
            int hash = 37;

            if (Type.Equals(TYPE_ODV_CONTACT))
            {
                hash = (hash * 13) + Name.GetHashCode();
                hash = (hash * 13) + (PlaceName?.GetHashCode() ?? 0);
                return hash;
            }
            if (Type.Equals(TYPE_ODV_STOP) || Type.Equals(TYPE_ODV_ANY_STOP))
            {
                hash = (hash * 13) + Id.GetHashCode();
                hash = (hash * 13) + Omc.GetHashCode();
                hash = (hash * 13) + PlaceID.GetHashCode();
                return hash;
            }
            if (Type.Equals(TYPE_ODV_POI) || Type.Equals(TYPE_ODV_ANY_POI) || Type.Equals(TYPE_ODV_POI_AREA) || Type.Equals(TYPE_ODV_POI_POINT))
            {
                hash = (hash * 13) + Id.GetHashCode();
                hash = (hash * 13) + Omc.GetHashCode();
                hash = (hash * 13) + PlaceID.GetHashCode();
                return hash;
            }
            if (Type.Equals(TYPE_ODV_ADDRESS) || Type.Equals(TYPE_ODV_STREET))
            {
                hash = (hash * 13) + Id.GetHashCode();
                hash = (hash * 13) + Omc.GetHashCode();
                hash = (hash * 13) + PlaceID.GetHashCode();
                return hash;
            }
            // Only coordinate-like types add X and Y to the hash. Any other type that is not
            // handled above falls through with the seed unchanged.
            if (Type.Equals(TYPE_ODV_COORD) || Type.Equals(TYPE_ODV_SINGLEHOUSE) || Type.Equals(TYPE_ODV_LOCATION))
            {
                hash = (hash * 13) + CoordX.GetHashCode();
                hash = (hash * 13) + CoordY.GetHashCode();
            }
            return hash;
        }

        #endregion

        #region Add-Methods
        /// <summary>
        /// The name and id of a stop are used unchanged in the stop branch of GetParameterString.
        /// </summary>
        public void SetAsStop(string name, string id)
        {
            Id = id;
            Name = name;
            Type = Odv.TYPE_ODV_STOP;
        }
        public void SetAsTrip(string efaLineID, string tripKey)
        {
            Type = Odv.TYPE_ODV_TRIP;
            // The trip id is the line id and the trip key joined with ':', and it is URL-encoded
            // when sent.
            Id = efaLineID + ":" + tripKey;
        }
        #endregion
    
        #region JSON Parser
        /// <summary>
        /// The keys written here must match those read in FromJSON. Realtime values are written as
        /// absolute times and read back as delays.
        /// </summary>
        public JObject ToJSON()
        {
            JObject root = new JObject();
            root.Add("accuracy", Accuracy);
            root.Add("addName", AdditionalName);
            root.Add("area", Area);
            root.Add("x", CoordX);
            root.Add("y", CoordY);
            root.Add("elev", Elevation);
            root.Add("desc", Description);
            root.Add("divaPlat", DIVAPlatform);
            root.Add("fkey", ForeignKey);
            root.Add("id", Id);
            root.Add("hasRealtime", IsRealtimeMonitored);
            root.Add("level", Level);
            root.Add("mot", MajorMot);
            root.Add("map", MapName);
            root.Add("name", Name);
            root.Add("omc", Omc);
            root.Add("place", PlaceName);
            root.Add("placeID", PlaceID);
            root.Add("plannedTime", PlannedTime);
            root.Add("plate", PlateCode);
            root.Add("platform", PlatformString);
            root.Add("realTime", RealTime);
            root.Add("stateless", StatelessID);
            root.Add("type", Type);
            if (AdditionalStopInfo != null)
            {
                root.Add("arrPlannedTime", AdditionalStopInfo.ArrivalPlannedTime);
                root.Add("arrRealTime", AdditionalStopInfo.ArrivalRealTime);
                root.Add("depPlannedTime", AdditionalStopInfo.DeparturePlannedTime);
                root.Add("depRealTime", AdditionalStopInfo.DepartureRealTime);
                root.Add("globalID", AdditionalStopInfo.GlobalId);
                root.Add("pointGlobalID", AdditionalStopInfo.PointGlobalId);
            }                
            if (AvailableMots != null)
            {
                JArray jContains = new JArray(AvailableMots);
                root.Add("mots", jContains);
            }
            if (AvailableMotsOfAssignedStops != null)
            {
                JArray jContains = new JArray(AvailableMotsOfAssignedStops);
                root.Add("motsAssigned", jContains);
            }
            if (TariffZones != null)
            {
                JArray jContains = new JArray(TariffZones);
                root.Add("zones", jContains);
            }
            if (Attributes != null)
            {
                JObject jOdvAttributes = new JObject();
                root.Add("attr", jOdvAttributes);
                foreach (String key in Attributes.Keys)
                {
                    jOdvAttributes.Add(key, Attributes[key]);
                }
            }
            return root;
        }

        /// <summary>
        /// Every scalar key is cast explicitly. A missing numeric or bool key throws, while missing
        /// strings become null. Type is read first so it is set before anything else.
        /// </summary>
        public static Odv FromJSON(JObject json)
        {
            Odv odv = new Odv();
            odv.Type = (string)json["type"];
            odv.Accuracy = (double)json["accuracy"];
            odv.AdditionalName = (string)json["addName"];
            odv.Area = (string)json["area"];
            odv.CoordX = (double)json["x"];
            odv.CoordY = (double)json["y"];
            odv.Elevation = (double)json["elev"];
            odv.Description = (string)json["desc"];
            odv.DIVAPlatform = (string)json["divaPlat"];
            odv.ForeignKey = (string)json["fkey"];
            odv.Id = (string)json["id"];
            odv.IsRealtimeMonitored = (bool)json["hasRealtime"];
            odv.Level = (int)json["level"];
            odv.MajorMot = (int)json["mot"];
            odv.MapName = (string)json["map"];
            odv.Name = (string)json["name"];
            odv.Omc = (int)json["omc"];
            odv.PlaceName = (string)json["place"];
            odv.PlaceID = (int)json["placeID"];
            odv.PlannedTime = (long)json["plannedTime"];
            odv.PlateCode = (string)json["plate"];
            odv.PlatformString = (string)json["platform"];
            odv.RealTime = (long)json["realTime"];
            odv.StatelessID = (string)json["stateless"];
            odv.AdditionalStopInfo = new AdditionalStopInformation();
            odv.AdditionalStopInfo.ArrivalPlannedTime = (long) (json["arrPlannedTime"]);
            // Stores the delay, not the absolute time, because ArrivalRealTime is derived as
            // planned time plus delay. Example: planned 1000 and real 61000 give a delay of 60000.
            odv.AdditionalStopInfo.ArrivalDelay = (long)(json["arrRealTime"]) - odv.AdditionalStopInfo.ArrivalPlannedTime;
            odv.AdditionalStopInfo.DeparturePlannedTime = (long)(json["depPlannedTime"]);
            odv.AdditionalStopInfo.DepartureDelay = (long)(json["depRealTime"]) - odv.AdditionalStopInfo.DeparturePlannedTime;
            odv.AdditionalStopInfo.GlobalId = (string)json["globalID"];
            odv.AdditionalStopInfo.PointGlobalId = (string)json["pointGlobalID"];
            if (json["mots"] != null)
            {
                JArray jContains = (JArray)json["mots"];
                foreach (JToken ejC in jContains)
                {
                    odv.AddAvailableMot((int)ejC);
                }
            }
            if (json["motsAssigned"] != null)
            {
                JArray jContains = (JArray)json["motsAssigned"];
                foreach (JToken ejC in jContains)
                {
                    odv.AddAvailableMotOfAssignedStop((int)ejC);
                }
            }
            if (json["zones"] != null)
            {
                JArray jContains = (JArray)json["zones"];
                foreach (JToken ejC in jContains)
                {
                    odv.AddTariffZone((string)ejC);
                    }
            }
            if (json["attr"] != null)
            {
                JObject jOdvAttributes = (JObject)json["attr"];
                foreach (JProperty jAttr in jOdvAttributes.Properties())
                {
                    // Dictionary.Add throws on a duplicate key. Attribute values are stored as
                    // their JSON text.
                    odv.Attributes.Add(jAttr.Name, jAttr.Value.ToString());
                }
            }
            return odv;
        }
        #endregion

        #region Intern Classes

        [DataContract]
        public class AdditionalStopInformation
        {
            public long DeparturePlannedTime { get; set; } = -1;

            public long ArrivalPlannedTime { get; set; } = -1;

            public long DepartureRealTime
            {
                get
                {
                    return DeparturePlannedTime + DepartureDelay;
                }
            }

            public long ArrivalRealTime
            {
                get
                {
                    return ArrivalPlannedTime + ArrivalDelay;
                }
            }

            public RealtimeStatus? RealtimeStatus { get; set; } = null;

            [DataMember]
            public string GlobalId { get; set; }

            [DataMember]
            public string PointGlobalId { get; set; }

            public long ArrivalDelay { get; set; } = 0;

            /// <summary>
            /// Integer division truncates toward zero. Example: 119999 ms gives 1 minute, and
            /// -90000 ms gives -1.
            /// </summary>
            public long ArrivalDelayMin
            {
                get { return ArrivalDelay / 1000 / 60; }
            }

            public long DepartureDelay { get; set; } = 0;

            public long DepartureDelayMin
            {
                get { return DepartureDelay / 1000 / 60; }
            }

            public int EFAOccupancy {get; set; } = -1;

            /// <summary>
            /// Refers to a line in another thread and gives more detailed information regarding optimal connections. See: Line.internalRelationID <br/>
            /// - PREV: first line<br/>
            /// - HAS: there are more corresponding lines. Some of them the first may be the line.<br/>
            /// - IS: there are no more line. This line can be connected directly.<br/>
            /// - NEXT: second line<br/>
            /// - COORDINATE: follow by the type 'optimal_transfer_area' => the actual stop area<br/>
            /// - COORDINATE: follow by the type 'coordinate' => the intermediate point for the near stop search
            /// </summary>
            public List<RelationKey> RelationKeys { get; private set; } = new List<RelationKey>();

            [DataMember]
            public List<Odv> AssignedStops;

            /// <summary>
            /// This restores the property defaults that deserialization skips. The delays keep 0,
            /// which is the default for long.
            /// </summary>
            [OnDeserializing()]
            public void OnDeserializing(StreamingContext context)
            {
                DeparturePlannedTime = -1;
                ArrivalPlannedTime = -1;
                RelationKeys = new List<RelationKey>();
                RealtimeStatus = null;
                EFAOccupancy = -1;
            }

            /// <summary>
            /// The AssignedStops list is shared by reference, not copied. GlobalId, the occupancy
            /// value and the relation keys are left unchanged.
            /// </summary>
            internal void CopyRealTimeFrom(AdditionalStopInformation additionalStopInfo)
            {
                DeparturePlannedTime = additionalStopInfo.DeparturePlannedTime;
                DepartureDelay = additionalStopInfo.DepartureDelay;
                ArrivalPlannedTime = additionalStopInfo.ArrivalPlannedTime;
                ArrivalDelay = additionalStopInfo.ArrivalDelay;
                RealtimeStatus = additionalStopInfo.RealtimeStatus;
                AssignedStops = additionalStopInfo.AssignedStops;
            }
        }

        [DataContract]
        public class CoordInfoDetails
        {
            [DataMember]
            public string Type { get; set; }
            [DataMember]
            public string ProviderID { get; set; }
            public string OperatingAreaID { get; set; }
            [DataMember]
            public VehicleSharingStation Station { get; set; }
            [DataMember]
            public ChargingStation ChargingStation { get; set; }
            [DataMember]
            public Vehicle Vehicle { get; set; }
            /// <summary>
            /// This infos will be only partly filled and updated on application resume events. 
            /// </summary>
            public RealTimeInfo RealTimeInfo { get; set; }
            public string Url { get; set; }
        }

        public class Link
        {
            public string Label
            {
                get;set;
            }

            public string Type
            {
                get;set;
            }

            public string Url 
            {
                get;set;
            }

            /// <summary>
            /// Links are equal when their Label and Url match. Type is ignored, which matches
            /// GetHashCode.
            /// </summary>
            override public bool Equals(object obj)
            {
                if (obj == null || !(obj is Link))
                    return false;

                Link other = (Link) obj;

                if ((Label != null && other.Label == null) || (Label == null && other.Label != null) || (Label != null && !Label.Equals(other.Label)))
                {
                    return false;
                }

                if ((Url != null && other.Url == null) || (Url == null && other.Url != null) || (Url != null && !Url.Equals(other.Url)))
                {
                    return false;
                }

                return true;
            }


            override public int GetHashCode()
            {
                int hash = 13;
                if (Label != null)
                {
                    hash = (hash * 7) + Label.GetHashCode();
                }
                if (Url != null)
                {
                    hash = (hash * 7) + Url.GetHashCode();
                }
                return hash;
            }

            override public string ToString()
            {
                return "[Label=" + Label + ";Url=" + Url + "]";
            }
        }

        public class RealTimeInfo
        {
            public DateTime LastUpdate { get; internal set; }

            public string LocationStatus { get; internal set; } = string.Empty;

            public bool IsOpen
            {
                get
                {
                    // Throws if LocationStatus has been set to null.
                    return LocationStatus.Equals("AVAILABLE");
                }
            }

            public int FreePlaces = -1;

            public int OccupiedPlaces = -1;

            public int OccupiedTrend = -1;

            public int OccupiedLevel = -1;

            public string DataSource = string.Empty;
        }

        [DataContract]
        public class Vehicle
        {
            [DataMember]
            public string Id;

            [DataMember]
            public string ForeignKey;

            [DataMember]
            public string VehicleType;

            [DataMember]
            public string VehicleFuncClass;

            [DataMember]
            public string VehicleClass;

            public string CategoryId;

            [DataMember]
            public string CategoryName;

            public string EngineType;
            
            public string GearshiftType;

            public string PhoneNumber;

            public int Capacity = -1;

            [DataMember]
            public string Plate;

            public int FuelLevel = -1;

            [DataMember]
            public string Position;

            public string InteriorState;

            public string ExteriorState;

            public string AndroidURI { get; internal set; } = string.Empty;

            public string IosURI { get; internal set; } = string.Empty;

            public string PlatformDependentURI
            {
                get
                {
                    // Any platform other than iOS gets the Android URI.
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        return IosURI;
                    return AndroidURI;
                }
            }

            public string Address { get; internal set; }

            public string VehicleModel { get; internal set; }

            public string RangeKm { get; internal set; }

            public string OperatorId { get; set; }
            public string OperatorName { get; set; }
        }

        [DataContract]
        public class VehicleSharingStation
        {
            public static readonly String BIKE = "bike";
            public static readonly String EBIKE = "eBike";
            public static readonly String COMBINED = "combined";
            public static readonly String CAR = "car";
            [DataMember]
            public string Address;
            [DataMember]
            public string ForeignKey;
            [DataMember]
            public string City;
            [DataMember]
            public string StationNumber;
            [DataMember]
            public string StationType = "";
            [DataMember]
            public string StationSubType = "";
            public Dictionary<string, int> TotalSlots;
            public Dictionary<string, int> EmptySlots;
            public Dictionary<string, int> FreeVehicles;
            public List<Vehicle> Vehicles = new List<Vehicle>();
            
            public static string GetDescription(Odv odv)
            {
                return AppConfig.Instance.OdvNamingCustomizer.GetVehicleSharingStationDescription(odv);
            }

            public string AndroidURI { get; internal set; } = string.Empty;

            public string IosURI { get; internal set; } = string.Empty;

            public string PlatformDependentURI
            {
                get
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        return IosURI;
                    return AndroidURI;
                }
            }
        }
        #endregion

        #region Const
        public const string TAG_CURRENTPOSITION = "TAG_CURRENTPOSITION";
        public const string TAG_DESTINATION = "TAG_DESTINATION";
        public const string TAG_DONT_SAVE_IN_PROFILE = "DONT_SAVE_IN_PROFILE";
        public const string TAG_ORIGIN = "TAG_ORIGIN";
        public const string TAG_INTERCHANGE_POINT = "TAG_INTERCHANGE_POINT";
        public const string TAG_PARKING = "TAG_PARKING";
        public const string TAG_VIA = "TAG_VIA";
        public const string TAG_MENTZTICKETING_APPROVED = "TAG_MENTZTICKETING_APPROVED";
        public const string TAG_ODV_OF_TURNINSTRUCTION = "TAG_ODV_OF_TURNINSTRUCTION";
        public const string TYPE_HEADER = "header";
        public const string TYPE_ODV_ADDRESS = "address";
        public const string TYPE_ODV_ANY = "any";
        public const string TYPE_ODV_ANY_POI = "any_poi";
        public const string TYPE_ODV_ANY_STOP = "any_stop";
        public const string TYPE_ODV_CHARGING_STATION = "charging_station";
        public const string TYPE_ODV_PARK_AND_RIDE = "park_and_ride";
        public const string TYPE_ODV_PARKING = "parking";
        public const string TYPE_ODV_BIKE_AND_RIDE = "bike_and_ride";
        public const string TYPE_ODV_BUILDINGNAME = "buildingname";
        public const string TYPE_ODV_BUS_POINT = "bus_point";
        public const string TYPE_ODV_CONTACT = "contact";
        public const string TYPE_ODV_COORD = "coord";
        public const string TYPE_ODV_CROSSING = "crossing";
        public const string TYPE_ODV_CURRENT_POSITION = "current_position";
        public const string TYPE_ODV_LOCATION = "loc";
        public const string TYPE_ODV_LOCATOR = "locator";
        public const string TYPE_ODV_POI = "poi";
        public const string TYPE_ODV_POI_AREA = "poi_area";
        public const string TYPE_ODV_POI_POINT = "poi_point";
        public const string TYPE_ODV_POSTCODE = "postcode";
        public const string TYPE_ODV_STOP = "stop";
        public const string TYPE_ODV_STREET = "street";
        public const string TYPE_ODV_SINGLEHOUSE = "singlehouse";
        public const string TYPE_ODV_TRIP = "trip";
        public const string TYPE_ODV_GLOBALID = "globalid";
        /// <summary>
        /// This field is mutable, unlike the constants above. Changing it affects the map name
        /// given to every new Odv object.
        /// </summary>
        public static string DEFAULT_MAP_TYPE = "WGS84[DD.ddddd]";
        #endregion
    }
}
